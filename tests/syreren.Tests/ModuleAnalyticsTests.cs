using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using syreren.Models;

namespace syreren.Tests;

/// <summary>
/// One account with pipelines, won/lost/open deals, contacts, organizations and products in the
/// current period (11–20 March 2024) and the previous one (1–10 March 2024).
/// </summary>
[Collection("api")]
public class ModuleAnalyticsTests(ApiFactory factory)
{
    private static readonly object Period = new { StartDate = "2024-03-11", EndDate = "2024-03-20" };
    private static readonly DateTime Current = new(2024, 3, 15, 10, 0, 0), Previous = new(2024, 3, 5, 10, 0, 0);

    private record Seeded(HttpClient Client, string A, string B, string C, string Owner, string Second, string O1, string O2);

    private Seeded Seed()
    {
        var client = factory.SignedClient(out var ownerId);
        var tag = Guid.NewGuid().ToString("N")[..6];
        return factory.Use(ctx =>
        {
            var owner = ctx.Users.Single(u => u.Id == ownerId);
            var second = new User { Name = $"Second {tag}", Email = $"{tag}@test.local", Status = "Active", ParentId = ownerId };
            var team = new Team { Name = $"Team {tag}", UserId = ownerId, UserTeams = [new UserTeam { User = second }] };
            Pipeline NewPipeline(string name) => new()
            {
                Name = $"{name} {tag}", UserId = ownerId, CreatedAt = new DateTime(2024, 1, 1),
                Boards = [new Board { Name = "NEW LEAD", Index = 1, Color = "red" }, new Board { Name = "Won", Index = 2, Color = "green" }, new Board { Name = "Loss", Index = 3, Color = "grey" }]
            };
            var (a, b, c) = (NewPipeline("A"), NewPipeline("B"), NewPipeline("C"));
            a.PipelineUsers = [new PipelineUser { User = second }];
            a.PipelineTeams = [new PipelineTeam { Team = team }];
            ctx.Pipelines.AddRange(a, b, c);
            var o1 = new Organization { Name = $"O1 {tag}", UserId = ownerId, CreatedById = ownerId, CreatedAt = Current };
            var o2 = new Organization { Name = $"O2 {tag}", UserId = ownerId, CreatedById = ownerId, CreatedAt = Current.AddHours(1) };
            var o3 = new Organization { Name = $"O3 {tag}", UserId = ownerId, CreatedById = ownerId, CreatedAt = Previous };
            Deal NewDeal(Pipeline pipeline, string board, double amount, DateTime at, User? user = null, Organization? organization = null) => new()
            {
                Name = $"Deal {tag}", UserId = ownerId, Amount = amount, Board = pipeline.Boards!.Single(x => x.Name == board),
                CreatedAt = at, UpdatedAt = at, Organization = organization,
                DealUsers = user == null ? [] : [new DealUser { User = user }]
            };
            var a1 = NewDeal(a, "Won", 1000, Current, owner, o1);
            var a4 = NewDeal(a, "NEW LEAD", 300, Current, owner, o1);
            var b1 = NewDeal(b, "Won", 2000, Current, second, o2);
            ctx.Deals.AddRange(a1, a4, b1, NewDeal(a, "Won", 500, Current, second), NewDeal(a, "Loss", 200, Current, second),
                NewDeal(b, "NEW LEAD", 100, Current), NewDeal(a, "Won", 400, Previous), NewDeal(a, "Loss", 50, Previous));
            ctx.Organizations.Add(o3);
            var status = new ActivityStatus { Name = "Done", Color = "green", UserId = ownerId };
            ctx.Activities.Add(new Activity { Name = "Call", UserId = ownerId, Deal = a1, ActivityStatus = status, CreatedAt = Current, UpdatedAt = Current });
            Contact NewContact(DateTime at, Organization? organization = null) => new() { FirstName = "Contact", UserId = ownerId, CreatedAt = at, UpdatedAt = at, Organization = organization };
            var withDeal = NewContact(Current, o2);
            withDeal.ContactDeals = [new ContactDeal { Deal = b1 }];
            ctx.Contacts.AddRange(withDeal, NewContact(Current), NewContact(Current.AddDays(2)), NewContact(Previous), NewContact(Previous));
            Product NewProduct(string status, User by, DateTime at) => new() { Name = $"P {tag}", ProductId = tag, Status = status, Price = 10, Pipeline = a, CreatedById = by.Id, UserId = ownerId, CreatedAt = at, UpdatedAt = at };
            var sold = NewProduct("Active", second, Current.AddHours(2));
            sold.DealProducts = [new DealProduct { Deal = a1, Price = 10, Quantity = 1 }];
            ctx.Users.Add(second);
            ctx.SaveChanges();
            ctx.Products.AddRange(sold, NewProduct("Active", owner, Current), NewProduct("Inactive", second, Current.AddHours(1)), NewProduct("Active", owner, Previous));
            ctx.SaveChanges();
            return new Seeded(client, a.Name, b.Name, c.Name, owner.Name, second.Name, o1.Name, o2.Name);
        });
    }

    private static async Task<JsonElement> Post(Seeded s, string route)
    {
        var response = await s.Client.PostAsJsonAsync($"module-analytics/{route}", Period);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Body()).GetProperty("data");
    }

    private static void Figures(JsonElement figure, double current, double previous, double progress)
    {
        Assert.Equal(current, figure.GetProperty("current").GetDouble());
        Assert.Equal(previous, figure.GetProperty("previous").GetDouble());
        Assert.Equal(progress, figure.GetProperty("progress").GetDouble());
    }

    private static List<string?> Strings(JsonElement data, string name) => data.GetProperty(name).EnumerateArray().Select(e => e.GetString()).ToList();
    private static List<double> Numbers(JsonElement data, string name) => data.GetProperty(name).EnumerateArray().Select(e => e.GetDouble()).ToList();

    [Fact]
    public async Task ContactFigures()
    {
        var s = Seed();
        var counts = await Post(s, "contact/contacts-count");
        Figures(counts.GetProperty("totalContacts"), 3, 2, 50);
        Figures(counts.GetProperty("contactsWithDeals"), 1, 0, 100);
        Figures(counts.GetProperty("contactsWithoutDeals"), 2, 2, 0);

        var analysis = await Post(s, "contact/contact-analysis");
        Assert.Equal(10, analysis.GetProperty("categories").GetArrayLength());
        Assert.Equal("15 Mar", analysis.GetProperty("categories")[4].GetString());
        Assert.Equal([0, 0, 0, 0, 2, 0, 1, 0, 0, 0], Numbers(analysis, "contacts"));

        // The Today preset: hourly categories, and none of the 2024 contacts.
        var today = (await (await s.Client.PostAsJsonAsync("module-analytics/contact/contact-analysis", new { FilterBy = 0 })).Body()).GetProperty("data");
        Assert.Equal(24, today.GetProperty("categories").GetArrayLength());
        Assert.All(Numbers(today, "contacts"), n => Assert.Equal(0, n));
    }

    [Fact]
    public async Task DealFigures()
    {
        var s = Seed();
        var counts = await Post(s, "deal/deals-activities-count");
        Figures(counts.GetProperty("totalDeals"), 6, 2, 100);
        Figures(counts.GetProperty("wonDeals"), 3, 1, 100);
        Figures(counts.GetProperty("lostDeals"), 1, 1, 0);
        Figures(counts.GetProperty("openDeals"), 2, 0, 100);
        Figures(counts.GetProperty("dealsWithoutActivities"), 5, 2, 100);
        Figures(counts.GetProperty("totalActivities"), 1, 0, 100);

        var revenue = await Post(s, "deal/revenue-by-users");
        Assert.Equal([s.Second, s.Owner], Strings(revenue, "usernamesLabel"));
        Assert.Equal([2500, 1000], Numbers(revenue, "revenue"));
        Figures(revenue.GetProperty("totalRevenue"), 3500, 400, 100);

        var engaged = await Post(s, "deal/engaged-users");
        Assert.Equal([s.Second, s.Owner], Strings(engaged, "usernamesLabel"));
        Assert.Equal([3, 2], Numbers(engaged, "assigned"));
        Assert.Equal([0, 1], Numbers(engaged, "open"));
        Assert.Equal([2, 1], Numbers(engaged, "won"));
        Assert.Equal([1, 0], Numbers(engaged, "lost"));

        var stages = await Post(s, "deal/deals-by-stages");
        Assert.Equal(["NEW LEAD", "Won", "Loss"], Strings(stages, "stages"));
        Assert.Equal([2, 3, 1], Numbers(stages, "deals"));
        Assert.Equal([400, 3500, 200], Numbers(await Post(s, "deal/stages-wise-value"), "values"));

        var pipelines = await Post(s, "deal/deals-by-pipelines");
        Assert.Equal([s.A, s.B], Strings(pipelines, "pipelines"));
        Assert.Equal([4, 2], Numbers(pipelines, "deals"));

        var recent = Assert.Single((await Post(s, "deal/recent-activities")).EnumerateArray());
        Assert.Equal("Call", recent.GetProperty("activityName").GetString());
    }

    [Fact]
    public async Task OrganizationFigures()
    {
        var s = Seed();
        var counts = await Post(s, "organization/organizations-count");
        Figures(counts.GetProperty("totalOrganizations"), 2, 1, 100);
        Figures(counts.GetProperty("organizationsWithContacts"), 1, 0, 100);
        Figures(counts.GetProperty("organizationsWithDeals"), 2, 0, 100);

        var recent = await Post(s, "organization/recent-organizations");
        Assert.Equal([s.O2, s.O1], recent.EnumerateArray().Select(o => o.GetProperty("name").GetString()).ToList());

        var analysis = await Post(s, "organization/organization-analysis");
        Assert.Equal([s.O1, s.O2], Strings(analysis, "organizations"));
        Assert.Equal([2, 1], Numbers(analysis, "deals"));
        Assert.Equal([1300, 2000], Numbers(analysis, "values"));
    }

    [Fact]
    public async Task PipelineFigures()
    {
        var s = Seed();
        var withDeals = await Post(s, "pipeline/pipelines-with-dealscount");
        Assert.Equal([s.A, s.B, s.C], withDeals.EnumerateArray().Select(p => p.GetProperty("name").GetString()).ToList());
        Assert.Equal([4, 2, 0], withDeals.EnumerateArray().Select(p => p.GetProperty("dealsCount").GetInt32()).ToList());
        Figures((await Post(s, "pipeline/pipelines-without-deals")).GetProperty("pipelinesWithoutDeals"), 1, 2, -50);

        var won = await Post(s, "pipeline/top5-pipelines-by-won-deals");
        Assert.Equal([s.A, s.B], Strings(won, "pipelines"));
        Assert.Equal([2, 1], Numbers(won, "wonDeals"));
        var lost = await Post(s, "pipeline/top5-pipelines-by-lost-deals");
        Assert.Equal([s.A], Strings(lost, "pipelines"));
        var revenue = await Post(s, "pipeline/top5-pipelines-with-highest-reveue");
        Assert.Equal([s.B, s.A], Strings(revenue, "pipelines"));
        Assert.Equal([2000, 1500], Numbers(revenue, "revenue"));

        var connected = await Post(s, "pipeline/pipelines-connected-with-users-teams");
        Assert.Equal([1, 0, 0], Numbers(connected, "users"));
        Assert.Equal([1, 0, 0], Numbers(connected, "teams"));

        var values = await Post(s, "pipeline/pipeline-values");
        Figures(values.GetProperty("totalValue"), 4100, 450, 100);
        Figures(values.GetProperty("openValue"), 400, 0, 100);
        Figures(values.GetProperty("wonValue"), 3500, 400, 100);
        Figures(values.GetProperty("lostValue"), 200, 50, 100);

        var overview = await Post(s, "pipeline/pipeline-overview");
        Assert.Equal([1, 1, 0], Numbers(overview, "open"));
        Assert.Equal([2, 1, 0], Numbers(overview, "won"));
        Assert.Equal([1, 0, 0], Numbers(overview, "lost"));
    }

    [Fact]
    public async Task ProductFigures()
    {
        var s = Seed();
        var counts = await Post(s, "product/products-count");
        Figures(counts.GetProperty("totalProducts"), 3, 1, 100);
        Figures(counts.GetProperty("productsInDeals"), 1, 0, 100);
        var status = await Post(s, "product/active-Inactive-count");
        Figures(status.GetProperty("active"), 2, 1, 100);
        Figures(status.GetProperty("inactive"), 1, 0, 100);

        var users = await Post(s, "product/most-products-by-users");
        Assert.Equal([s.Second, s.Owner], Strings(users, "usernamesLabel"));
        Assert.Equal([2, 1], Numbers(users, "products"));
        Assert.Equal(["S", "T"], Strings(users, "usernames"));

        var recent = (await Post(s, "product/recent-products")).EnumerateArray().ToList();
        Assert.Equal(["Active", "Inactive", "Active"], recent.Select(p => p.GetProperty("status").GetString()).ToList());
    }
}
