using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using syreren.Models;
using syreren.Utils.TokenClaims;

namespace syreren.Tests;

[Collection("api")]
public class PipelineProbeTmp(ApiFactory factory)
{
    [Fact]
    public async Task Probe()
    {
        var client = factory.SignedClient(out var ownerId);
        var (childId, token) = factory.Use(ctx =>
        {
            var role = new Role { Name = "r", UserId = ownerId };
            var u = new User { Name = "Kid", Email = $"{Guid.NewGuid():N}@t.l", Status = "Active", ParentId = ownerId, Role = role, Setting = new UserSetting { TimeZone = "UTC", DateFormat = "yyyy-MM-dd", TimeFormat = "HH:mm", Currency = "USD" } };
            ctx.Users.Add(u); ctx.SaveChanges();
            return (u.Id, "");
        });
        string tok;
        using (var scope = factory.Services.CreateScope())
        {
            var ctx = scope.ServiceProvider.GetRequiredService<syreren.Configurations.DatabaseContext>();
            var u = ctx.Users.Single(x => x.Id == childId); ctx.Entry(u).Reference(x => x.Setting).Load();
            tok = scope.ServiceProvider.GetRequiredService<IJwtToken>().GenerateToken(u);
        }
        var kid = factory.CreateClient(); kid.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", tok);
        var name = $"Sh {Guid.NewGuid():N}";
        var r = await client.PostAsJsonAsync("pipelines", new { Name = name, Boards = new[] { new { index = 1, Name = "New", Color = "red", BoardType = 1 } }, TeamIds = Array.Empty<Guid>(), UserIds = new[] { childId } });
        Console.WriteLine("create " + r.StatusCode + await r.Content.ReadAsStringAsync());
        var pid = factory.Use(ctx => ctx.Pipelines.Single(p => p.Name == name).Id);
        var board = factory.Use(ctx => ctx.Boards.First(b => b.PipelineId == pid).Id);
        factory.Use(ctx => { ctx.Deals.Add(new Deal { Name = "mine", UserId = ownerId, BoardId = board, ClosingDate = DateTime.Now, DealUsers = new List<DealUser> { new DealUser { UserId = childId } } }); ctx.Deals.Add(new Deal { Name = "notmine", UserId = ownerId, BoardId = board, ClosingDate = DateTime.Now }); return ctx.SaveChanges(); });
        r = await kid.GetAsync("pipelines");
        Console.WriteLine("kid list " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.GetAsync($"pipelines/{pid}");
        Console.WriteLine("kid grid " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.GetAsync($"pipelines/{pid}?displayType=table");
        Console.WriteLine("kid table " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.GetAsync($"pipelines/get-activities-count/{pid}");
        Console.WriteLine("kid counts " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.GetAsync($"pipelines/pipeline-details/{pid}");
        Console.WriteLine("kid details " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.PostAsJsonAsync("pipelines", new { Name = name + "k", Boards = Array.Empty<object>(), TeamIds = Array.Empty<Guid>(), UserIds = Array.Empty<Guid>() });
        Console.WriteLine("kid create " + r.StatusCode + await r.Content.ReadAsStringAsync());
        r = await kid.GetAsync("pipelines");
        Console.WriteLine("kid list2 " + r.StatusCode + (await r.Content.ReadAsStringAsync()).Length);
    }
}
