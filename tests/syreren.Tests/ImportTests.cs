using System.Net;
using System.Net.Http.Json;
using System.Text;
using ClosedXML.Excel;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using syreren.Models;
using syreren.ServiceWorkers.ImportServiceWorker;

namespace syreren.Tests;

/// <summary>
/// Imports: uploads are stored through the storage stand-in (127.0.0.1:5090) and recorded; one
/// pass of each worker, called directly, creates the rows.
/// </summary>
[Collection("api")]
public class ImportTests(ApiFactory factory)
{
    private static byte[] Xlsx(params string[][] rows)
    {
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 1, c + 1).Value = rows[r][c];
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return stream.ToArray();
    }

    private const string ActivityHeader = "ActivityName,ActivityDueDate,ActivityIsSetTimeAndDuration,ActivityIsRepeat,ActivityIsReminder,ActivityStartTime,ActivityEndTime,ActivityRepeatInterval,ActivityRepeatUntil,ActivityReminderOnDueDate,ActivityReminderOnTime,ActivityPriority,ActivityExpectedOutcome,ActivityActualOutcome,ActivityDescription";

    private static Task<HttpResponseMessage> Upload(HttpClient client, string kind, string field, string fileName, byte[] file, params (string Name, object Value)[] fields)
    {
        var form = new MultipartFormDataContent { { new ByteArrayContent(file), field, fileName } };
        foreach (var (name, value) in fields) form.Add(new StringContent(value.ToString()!), name);
        return client.PostAsync($"import-deals/upload-{kind}-file", form);
    }

    private Task RunWorkers() => Task.WhenAll(factory.Services.GetServices<IHostedService>().Select(worker => worker switch
    {
        ActivityImportWorker w => w.DoTheActivityImport(default),
        DealImportWorker w => w.DoTheDealImport(default),
        OrganizationImportWorker w => w.DoTheOrganizationImport(default),
        ContactImportWorker w => w.DoTheContactImport(default),
        PipelineImportWorker w => w.DoThePipelineImport(default),
        _ => Task.CompletedTask
    }));

    private (Guid Pipeline, Guid First, Guid Second) AddPipeline(Guid userId, string name) => factory.Use(ctx =>
    {
        var pipeline = new Pipeline { Name = name, UserId = userId, Boards = [new Board { Name = "Lead", Color = "#111", Index = 0 }, new Board { Name = "Won", Color = "#222", Index = 1 }] };
        ctx.Pipelines.Add(pipeline);
        ctx.SaveChanges();
        return (pipeline.Id, pipeline.Boards.Single(b => b.Index == 0).Id, pipeline.Boards.Single(b => b.Index == 1).Id);
    });

    [Fact]
    public async Task PipelinesAndTheirDealsAreListed()
    {
        var client = factory.SignedClient(out var userId);
        var (pipeline, lead, _) = AddPipeline(userId, "Listed pipeline");
        factory.Use(ctx => { ctx.Deals.Add(new Deal { Name = "Listed deal", BoardId = lead, UserId = userId }); return ctx.SaveChanges(); });

        var pipelines = (await (await client.GetAsync("import-deals/get-pipelines-list")).Body()).GetProperty("data");
        var listed = Assert.Single(pipelines.EnumerateArray());
        Assert.Equal(pipeline, listed.GetProperty("id").GetGuid());
        Assert.Equal(["Lead", "Won"], listed.GetProperty("boards").EnumerateArray().Select(b => b.GetProperty("name").GetString()));

        var deals = (await (await client.PostAsJsonAsync("import-deals/get-pipelines-deal-list", new { PipelineId = pipeline })).Body()).GetProperty("data");
        Assert.Equal("Listed deal", Assert.Single(deals.EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public async Task UploadedFilesAreImportedByOnePassOfTheWorkers()
    {
        var client = factory.SignedClient(out var userId);
        var tag = Guid.NewGuid().ToString("N")[..8];
        var (pipeline, lead, _) = AddPipeline(userId, $"Import pipeline {tag}");
        var (teamId, typeId) = factory.Use(ctx =>
        {
            var team = new Team { Name = $"Team {tag}", UserId = userId };
            var type = new ActivityType { Name = $"Call {tag}", UserId = userId };
            ctx.AddRange(team, type);
            ctx.SaveChanges();
            return (team.Id, type.Id);
        });
        (string, object)[] share = [("UserIds", userId), ("TeamIds", teamId)];

        var sample = await client.GetAsync($"import-deals/download-deals-sample-file/{pipeline}");
        using var workbook = new XLWorkbook(await sample.Content.ReadAsStreamAsync());
        var sheet = workbook.Worksheet(1);
        Assert.Equal(["Name", "Amount", "ClosingDate", "Description"], sheet.Row(1).CellsUsed().Select(c => c.GetString()));
        sheet.Cell(2, 1).Value = $"Deal A {tag}"; sheet.Cell(2, 2).Value = 1500.5; sheet.Cell(2, 3).Value = new DateTime(2030, 3, 1);
        sheet.Cell(3, 1).Value = $"Deal B {tag}"; sheet.Cell(3, 4).Value = "Second";
        using var deals = new MemoryStream();
        workbook.SaveAs(deals);

        var activities = ActivityHeader + "\n"
            + $"Call A {tag},2030-01-05,false,false,false,09:00,10:00,,,,,High,,,First\nCall B {tag},2030-01-06,false,false,false,,,,,,,,,,\n";
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "activities", "ActivityFile", "a.csv", Encoding.UTF8.GetBytes(activities), [("ActivityTypeId", typeId), .. share])).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "deals", "DealFile", "d.xlsx", deals.ToArray(), [("PipelineId", pipeline), .. share])).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "organizations", "OrganizationFile", "o.csv", Encoding.UTF8.GetBytes($"Name,Email\nOrg A {tag},A@ORG.TEST\nOrg B {tag},\n"), share)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "contacts", "ContactFile", "c.xlsx", Xlsx(["FirstName", "LastName"], [$"Ann {tag}", "Lee"], [$"Bob {tag}", ""]), share)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "pipelines", "PipelineFile", "p.xlsx", Xlsx(["Name"], [$"Imported {tag}"]), share)).StatusCode);

        await RunWorkers();

        factory.Use(ctx =>
        {
            var imported = ctx.Activities.Include(a => a.ActivityUsers).Include(a => a.ActivityTeams).Where(a => a.Name!.EndsWith(tag)).OrderBy(a => a.Name).ToList();
            Assert.Equal([new DateTime(2030, 1, 5), new DateTime(2030, 1, 6)], imported.Select(a => a.Date));
            Assert.All(imported, a => Assert.Equal(typeId, a.ActivityTypeId));
            Assert.All(imported, a => Assert.Equal(teamId, Assert.Single(a.ActivityTeams!).TeamId));

            var importedDeals = ctx.Deals.Include(d => d.DealUsers).Include(d => d.DealTeams).Where(d => d.Name.EndsWith(tag)).OrderBy(d => d.Name).ToList();
            Assert.Equal([1500.5, null], importedDeals.Select(d => d.Amount));
            Assert.Equal(new DateTime(2030, 3, 1), importedDeals[0].ClosingDate);
            Assert.All(importedDeals, d => Assert.Equal((lead, userId, teamId), (d.BoardId, Assert.Single(d.DealUsers!).UserId, Assert.Single(d.DealTeams!).TeamId)));

            var orgs = ctx.Organizations.Where(o => o.Name!.EndsWith(tag)).OrderBy(o => o.Name).ToList();
            Assert.Equal(["a@org.test", null], orgs.Select(o => o.Email));
            Assert.Equal(2, ctx.OrganizationTeams.Count(t => t.TeamId == teamId));

            var contacts = ctx.Contacts.Include(c => c.ContactUsers).Where(c => c.FirstName.EndsWith(tag)).ToList();
            Assert.Equal(2, contacts.Count(c => c.UserId == userId && c.ContactUsers!.Single().UserId == userId));

            var imported_pipeline = ctx.Pipelines.Include(p => p.PipelineTeams).Single(p => p.Name == $"Imported {tag}");
            Assert.Equal((userId, teamId), (imported_pipeline.UserId!.Value, imported_pipeline.PipelineTeams!.Single().TeamId));

            Assert.False(ctx.ActivityRecords.Any(r => !r.IsCompleted) || ctx.DealRecords.Any(r => !r.IsCompleted) || ctx.OrganizationRecords.Any(r => !r.IsCompleted)
                || ctx.ContactRecords.Any(r => !r.IsCompleted) || ctx.PipelineRecords.Any(r => !r.IsCompleted));
            return 0;
        });
    }

    [Fact]
    public async Task UploadRulesBoardChoiceAndUnreadableFiles()
    {
        var client = factory.SignedClient(out var userId);
        var tag = Guid.NewGuid().ToString("N")[..8];
        var (pipeline, _, won) = AddPipeline(userId, $"Rules pipeline {tag}");

        // Formats outside the form's list are refused; a pipeline of another account has no sample.
        Assert.Equal(HttpStatusCode.BadRequest, (await Upload(client, "contacts", "ContactFile", "c.csv", Encoding.UTF8.GetBytes("FirstName\nAnn\n"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await factory.SignedClient().GetAsync($"import-deals/download-deals-sample-file/{pipeline}")).StatusCode);

        // A named board takes the deals; an unreadable file ends completed with no rows.
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "deals", "DealFile", "d.xlsx", Xlsx(["Name"], [$"Won deal {tag}"]), ("PipelineId", pipeline), ("BoardId", won))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "pipelines", "PipelineFile", "p.xlsx", Encoding.UTF8.GetBytes("not a workbook"))).StatusCode);
        // A stored activity file that is gone stops neither the worker nor the other imports.
        var missing = factory.Use(ctx => { var r = new ActivityRecord { ParentId = userId, UserId = userId, FileUrl = $"missing/{tag}.csv", UserIds = [], TeamIds = [] }; ctx.Add(r); ctx.SaveChanges(); return r.Id; });
        // A repeat row with an empty end and a sheet's blank row stop none of the rows after them.
        var typeId = factory.Use(ctx => { var type = new ActivityType { Name = $"Visit {tag}", UserId = userId }; ctx.Add(type); ctx.SaveChanges(); return type.Id; });
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "activities", "ActivityFile", "a.csv", Encoding.UTF8.GetBytes($"{ActivityHeader}\nRepeat {tag},2030-01-05,false,true,false,,,Everyday,,,,,,,\nAfter {tag},2030-01-06,false,false,false,,,,,,,,,,\n"), ("ActivityTypeId", typeId))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Upload(client, "activities", "ActivityFile", "a.xlsx", Xlsx(ActivityHeader.Split(','), [], [$"Sheet {tag}", "2030-01-07"]), ("ActivityTypeId", typeId))).StatusCode);
        // A member's import, the first of a repeat as its copies, belongs to the account.
        var member = factory.SignedClient(out var memberId);
        factory.Use(ctx => { ctx.Users.Find(memberId)!.ParentId = userId; return ctx.SaveChanges(); });
        Assert.Equal(HttpStatusCode.OK, (await Upload(member, "activities", "ActivityFile", "m.csv", Encoding.UTF8.GetBytes($"{ActivityHeader}\nMember {tag},2030-01-08,false,true,false,,,Everyday,2030-01-09,,,,,,\n"), ("ActivityTypeId", typeId))).StatusCode);
        await RunWorkers();
        Assert.Equal([userId, userId], factory.Use(ctx => ctx.Activities.Where(a => a.Name == $"Member {tag}").Select(a => a.UserId!.Value).ToList()));
        Assert.True(factory.Use(ctx => ctx.ActivityRecords.Single(r => r.Id == missing).IsCompleted));
        Assert.Equal(2, factory.Use(ctx => ctx.Activities.Count(a => a.Name == $"After {tag}" || a.Name == $"Sheet {tag}")));

        Assert.Equal(won, factory.Use(ctx => ctx.Deals.Single(d => d.Name == $"Won deal {tag}").BoardId));
        Assert.True(factory.Use(ctx => ctx.PipelineRecords.Where(r => r.UserId == userId).All(r => r.IsCompleted) && !ctx.Pipelines.Any(p => p.UserId == userId && p.Name != $"Rules pipeline {tag}")));
    }
}
