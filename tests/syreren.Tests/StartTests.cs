using System.Net;

namespace syreren.Tests;

[Collection("api")]
public class StartTests(ApiFactory factory)
{
    [Fact]
    public async Task SchemaAndModulesAreSeededAndTokensAreRequired()
    {
        var anonymous = await factory.CreateClient().GetAsync("deal/type/get-types-DDL");
        Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

        Assert.Equal("Contacts", factory.Use(c => c.AppModules.Single(m => m.Index == 1).Name));
        Assert.Contains("Module Based Analytics", factory.Use(c => c.AppModules.Select(m => m.Name).ToList()));

        var signed = await factory.SignedClient().GetAsync("deal/type/get-types-DDL");
        Assert.Equal(HttpStatusCode.NotFound, signed.StatusCode);
    }
}
