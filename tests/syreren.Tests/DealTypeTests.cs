using System.Net;
using System.Net.Http.Json;

namespace syreren.Tests;

[Collection("api")]
public class DealTypeTests(ApiFactory factory)
{
    [Fact]
    public async Task AddListUpdateDeleteDealTypes()
    {
        var client = factory.SignedClient();
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/type/add", new { Name = "Retail" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/type/add", new { Name = "Wholesale" })).StatusCode);

        var page = await (await client.GetAsync("deal/type/get-types?PageNumber=1&PageSize=1&order=asc&sortBy=name")).Body();
        Assert.Equal(2, page.GetProperty("data").GetProperty("totalCount").GetInt32());
        Assert.Equal("Retail", page.GetProperty("data").GetProperty("values")[0].GetProperty("name").GetString());

        var ddl = (await (await client.GetAsync("deal/type/get-types-DDL")).Body()).GetProperty("data");
        Assert.Equal(2, ddl.GetArrayLength());
        var retail = ddl.EnumerateArray().Single(t => t.GetProperty("label").GetString() == "Retail").GetProperty("id").GetGuid();
        var wholesale = ddl.EnumerateArray().Single(t => t.GetProperty("label").GetString() == "Wholesale").GetProperty("id").GetGuid();

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"deal/type/update/{retail}", new { Name = "Retail B2C" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"deal/type/delete/{wholesale}")).StatusCode);

        ddl = (await (await client.GetAsync("deal/type/get-types-DDL")).Body()).GetProperty("data");
        Assert.Equal("Retail B2C", Assert.Single(ddl.EnumerateArray()).GetProperty("label").GetString());
    }

    [Fact]
    public async Task EmptyNamesAreRefusedAndRepeatedNamesConflict()
    {
        var client = factory.SignedClient();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("deal/type/add", new { Name = (string?)null })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/type/add", new { Name = "Partner" })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("deal/type/add", new { Name = "partner" })).StatusCode);

        // Names are unique within one account, and a type keeps its own name on update.
        Assert.Equal(HttpStatusCode.OK, (await factory.SignedClient().PostAsJsonAsync("deal/type/add", new { Name = "Partner" })).StatusCode);
        var partner = (await (await client.GetAsync("deal/type/get-types-DDL")).Body()).GetProperty("data")[0].GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"deal/type/update/{partner}", new { Name = "Partner" })).StatusCode);
    }
}
