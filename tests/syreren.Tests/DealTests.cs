using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using syreren.Models;

namespace syreren.Tests;

[Collection("api")]
public class DealTests(ApiFactory factory)
{
    /// <summary>A pipeline with one board and one deal of the given account.</summary>
    private (Guid pipelineId, Guid dealId) NewDeal(Guid userId) => factory.Use(ctx =>
    {
        var pipeline = new Pipeline { Name = $"P-{Guid.NewGuid():N}", UserId = userId };
        var board = new Board { Name = "Lead", Color = "#fff", Pipeline = pipeline };
        var deal = new Deal { Name = $"D-{Guid.NewGuid():N}", UserId = userId, Board = board };
        ctx.Deals.Add(deal);
        ctx.SaveChanges();
        return (pipeline.Id, deal.Id);
    });

    private static async Task<JsonElement> Logs(HttpClient client, Guid dealId) =>
        (await (await client.GetAsync($"deal/log/{dealId}")).Body()).GetProperty("data");

    [Fact]
    public async Task ReasonIsAddedAndLogsListNewestFirstInCallersFormat()
    {
        var client = factory.SignedClient(out var userId);
        var (_, dealId) = NewDeal(userId);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"deal/log/{dealId}")).StatusCode);
        var (reasonId, remarkId) = factory.Use(ctx =>
        {
            var reason = new Reason { Title = "Too pricey", Remarks = "", UserId = userId };
            var remark = new ReasonRemark { Remarks = "Budget cut" };
            ctx.AddRange(reason, remark);
            ctx.DealLogs.Add(new DealLog { DealId = dealId, UserId = userId, Text = "old", CreatedAt = new DateTime(2020, 1, 2, 3, 4, 0) });
            ctx.SaveChanges();
            return (reason.Id, remark.Id);
        });

        var res = await client.PostAsJsonAsync("deal-reasons", new { DealId = dealId, ReasonId = reasonId, ReasonRemarkId = remarkId });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        Assert.True(factory.Use(ctx => ctx.DealReasons.Any(r => r.DealId == dealId && r.ReasonId == reasonId)));

        var logs = await Logs(client, dealId);
        Assert.Equal(2, logs.GetArrayLength());
        Assert.Contains("Too pricey", logs[0].GetProperty("text").GetString());
        Assert.Contains("Budget cut", logs[0].GetProperty("text").GetString());
        Assert.Equal("Test User", logs[0].GetProperty("userName").GetString());
        Assert.Equal("2020-01-02 03:04", logs[1].GetProperty("formattedCreatedAt").GetString());
    }

    [Fact]
    public async Task NotesAreAddedListedEditedDeletedAndLogged()
    {
        var client = factory.SignedClient(out var userId);
        var (_, dealId) = NewDeal(userId);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/note", new { DealId = dealId, Note = "alpha call" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/note", new { DealId = dealId, Note = "beta mail" })).StatusCode);

        var page = (await (await client.GetAsync($"deal/note/{dealId}?PageNumber=1&PageSize=1&order=asc&sortBy=note")).Body()).GetProperty("data");
        Assert.Equal(2, page.GetProperty("totalRecords").GetInt32());
        var first = page.GetProperty("data")[0];
        Assert.Equal("alpha call", first.GetProperty("note").GetString());
        var noteId = first.GetProperty("id").GetGuid();

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"deal/note/{noteId}", new { Note = "alpha call done" })).StatusCode);
        var found = (await (await client.GetAsync($"deal/note/{dealId}?search=DONE")).Body()).GetProperty("data").GetProperty("data");
        Assert.Equal("alpha call done", Assert.Single(found.EnumerateArray()).GetProperty("note").GetString());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"deal/note/{noteId}")).StatusCode);
        Assert.Equal(1, factory.Use(ctx => ctx.Notes.Count(n => n.DealId == dealId)));

        var texts = (await Logs(client, dealId)).EnumerateArray().Select(l => l.GetProperty("text").GetString()).ToList();
        Assert.Equal(["Deleted a note", "Updated a note", "Added a note", "Added a note"], texts);
    }

    [Fact]
    public async Task NotesOfAnotherAccountAreNotReached()
    {
        var owner = factory.SignedClient(out var ownerId);
        var (_, dealId) = NewDeal(ownerId);
        Assert.Equal(HttpStatusCode.OK, (await owner.PostAsJsonAsync("deal/note", new { DealId = dealId, Note = "private" })).StatusCode);
        var noteId = factory.Use(ctx => ctx.Notes.Single(n => n.DealId == dealId).Id);

        var other = factory.SignedClient();
        Assert.Equal(HttpStatusCode.NotFound, (await other.PostAsJsonAsync("deal/note", new { DealId = dealId, Note = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"deal/note/{dealId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.PutAsJsonAsync($"deal/note/{noteId}", new { Note = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.DeleteAsync($"deal/note/{noteId}")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await owner.PostAsJsonAsync("deal/note", new { DealId = dealId })).StatusCode);
    }

    [Fact]
    public async Task ProductsAreCreatedAddedListedUpdatedDeletedAndLogged()
    {
        var client = factory.SignedClient(out var userId);
        var (pipelineId, dealId) = NewDeal(userId);
        var res = await client.PostAsJsonAsync("deal/product/create-product-in-deal",
            new { pipelineId, dealId, productCode = "P-1", name = "Widget", price = 10m, Discount = 0m, quantity = 2 });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        var gadgetId = factory.Use(ctx =>
        {
            var p = new Product { Name = "Gadget", Price = 5m, ProductId = "P-2", Status = "Active", PipelineId = pipelineId, UserId = userId, CreatedById = userId };
            ctx.Products.Add(p);
            ctx.SaveChanges();
            return p.Id;
        });

        var list = (await (await client.GetAsync($"deal/product/get-products-list?pipelineId={pipelineId}&search=gad")).Body()).GetProperty("data");
        Assert.Equal("P-2", Assert.Single(list.EnumerateArray()).GetProperty("productCode").GetString());

        res = await client.PostAsJsonAsync("deal/product/add-product-in-deal", new { id = gadgetId, pipelineId, dealId, price = 4m, Discount = 50m, quantity = 3 });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);

        var page = (await (await client.GetAsync($"deal/product?dealId={dealId}&PageNumber=1&PageSize=10&order=desc&sortBy=totalamount")).Body()).GetProperty("data");
        Assert.Equal(2, page.GetProperty("totalNumberOfItems").GetInt32());
        var items = page.GetProperty("items");
        Assert.Equal("Widget", items[0].GetProperty("name").GetString());
        Assert.Equal(6m, items[1].GetProperty("totalAmount").GetDecimal());
        var widgetLine = items[0].GetProperty("id").GetGuid();
        var widgetId = items[0].GetProperty("productId").GetGuid();

        res = await client.PutAsJsonAsync($"deal/product/update-product-in-deal/{widgetLine}",
            new { Name = "Widget Pro", productId = widgetId.ToString(), dealId = dealId.ToString(), price = 12m, Discount = 0m, quantity = 1 });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"deal/product/delete-product-in-deal/{widgetLine}?DealId={dealId}")).StatusCode);

        page = (await (await client.GetAsync($"deal/product?dealId={dealId}")).Body()).GetProperty("data");
        Assert.Equal("Gadget", Assert.Single(page.GetProperty("items").EnumerateArray()).GetProperty("name").GetString());
        var texts = (await Logs(client, dealId)).EnumerateArray().Select(l => l.GetProperty("text").GetString()!).ToList();
        Assert.Equal(4, texts.Count);
        Assert.Contains("Product deleted", texts[0]);
        Assert.Contains("Widget Pro", texts[0]);
        Assert.Contains("Product details updated", texts[1]);
        Assert.Equal(3, factory.Use(ctx => ctx.ProductLogs.Count(l => l.ProductId == widgetId)));
        Assert.Equal(1, factory.Use(ctx => ctx.ProductLogs.Count(l => l.ProductId == gadgetId)));
    }

    [Fact]
    public async Task ProductRulesRefuseBadPricesRepeatedCodesAndOtherDeals()
    {
        var client = factory.SignedClient(out var userId);
        var (pipelineId, dealId) = NewDeal(userId);
        var create = new { pipelineId, dealId, productCode = "C-1", name = "Cable", price = 0m, Discount = 0m, quantity = 1 };
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("deal/product/create-product-in-deal", create)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("deal/product/create-product-in-deal", create with { price = 1m })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("deal/product/create-product-in-deal", create with { price = 1m, name = "Cable 2" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("deal/product/create-product-in-deal", create with { price = 1m, productCode = "C-2", dealId = Guid.NewGuid() })).StatusCode);

        var line = factory.Use(ctx => ctx.DealProducts.Single(dp => dp.DealId == dealId).Id);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"deal/product/delete-product-in-deal/{line}?DealId={Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await factory.SignedClient().DeleteAsync($"deal/product/delete-product-in-deal/{line}?DealId={dealId}")).StatusCode);
        Assert.True(factory.Use(ctx => ctx.DealProducts.Any(dp => dp.Id == line)));

        // Another account's deal and pipeline take no product, new or existing.
        factory.SignedClient(out var otherId);
        var (otherPipeline, otherDeal) = NewDeal(otherId);
        var productId = factory.Use(ctx => ctx.Products.Single(p => p.ProductId == "C-1").Id);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("deal/product/create-product-in-deal", create with { price = 1m, productCode = "C-3", pipelineId = otherPipeline, dealId = otherDeal })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("deal/product/add-product-in-deal", new { id = productId, pipelineId = otherPipeline, dealId = otherDeal, price = 1m, Discount = 0m, quantity = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("deal/product/add-product-in-deal", new { id = productId, pipelineId, dealId = otherDeal, price = 1m, Discount = 0m, quantity = 1 })).StatusCode);
        Assert.False(factory.Use(ctx => ctx.DealProducts.Any(dp => dp.DealId == otherDeal)));
    }
}
