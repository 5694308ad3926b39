using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using syreren.Models;
using syreren.Utils.Enums;

namespace syreren.Tests;

[Collection("api")]
public class ActivityTests(ApiFactory factory)
{
    private record Seeded(Guid TypeId, Guid StatusId, Guid OtherStatusId, Guid PipelineId, Guid DealId);

    // An activity type, two statuses and a pipeline with one deal, owned by userId.
    private Seeded Seed(Guid userId, string tag) => factory.Use(ctx =>
    {
        var type = new ActivityType { Name = "Call " + tag, UserId = userId };
        var open = new ActivityStatus { Name = "Open " + tag, Color = "#0f0", StatusType = ActivityStatusType.Active, UserId = userId };
        var done = new ActivityStatus { Name = "Done " + tag, Color = "#00f", StatusType = ActivityStatusType.Closed, UserId = userId };
        var board = new Board { Name = "Lead", Color = "#000" };
        var pipeline = new Pipeline { Name = "Sales " + tag, UserId = userId, Boards = [board] };
        ctx.AddRange(type, open, done, pipeline);
        ctx.SaveChanges();
        var deal = new Deal { Name = "Deal " + tag, UserId = userId, BoardId = board.Id, Amount = 1500, ClosingDate = new DateTime(2030, 2, 1) };
        ctx.Add(deal);
        ctx.SaveChanges();
        return new Seeded(type.Id, open.Id, done.Id, pipeline.Id, deal.Id);
    });

    private static object NewActivity(Seeded s, string name, Guid? statusId) => new
    {
        date = "2030-01-15",
        name,
        activityTypeId = s.TypeId.ToString(),
        activityStatusId = statusId?.ToString(),
        dealId = s.DealId.ToString(),
        priority = 1
    };

    private Guid ActivityId(Guid userId, string name) => factory.Use(ctx => ctx.Activities.Single(a => a.UserId == userId && a.Name == name).Id);

    private List<string?> ActivityLog(Guid activityId) => factory.Use(ctx => ctx.ActivityLogs.Where(l => l.ActivityId == activityId).Select(l => l.Text).ToList());

    private List<string?> DealLog(Guid dealId) => factory.Use(ctx => ctx.DealLogs.Where(l => l.DealId == dealId).Select(l => l.Text).ToList());

    private static JsonElement[] Rows(JsonElement table) => table.GetProperty("data").EnumerateArray().ToArray();

    [Fact]
    public async Task TwoActivitiesOnADealShowInBothViewsAndByStatus()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "views");
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity", NewActivity(s, "Alpha call", s.StatusId))).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity", NewActivity(s, "Beta call", null))).StatusCode);

        var grid = (await (await client.GetAsync("activity?displayType=grid")).Body()).GetProperty("data").GetProperty("responseGrid").EnumerateArray().ToArray();
        Assert.Equal(1, grid.Single(c => c.GetProperty("name").GetString() == "Without Status").GetProperty("count").GetInt32());
        Assert.Equal(1, grid.Single(c => c.GetProperty("id").GetGuid() == s.StatusId).GetProperty("count").GetInt32());
        Assert.Equal(0, grid.Single(c => c.GetProperty("id").GetGuid() == s.OtherStatusId).GetProperty("count").GetInt32());

        var table = (await (await client.GetAsync("activity?displayType=table&sortBy=name&order=desc&PageNumber=1&PageSize=1")).Body()).GetProperty("data").GetProperty("responseTable");
        Assert.Equal(2, table.GetProperty("totalCount").GetInt32());
        var first = Assert.Single(Rows(table));
        Assert.Equal("Beta call", first.GetProperty("name").GetString());
        Assert.Equal(s.DealId, first.GetProperty("relatedTo").GetProperty("dealId").GetGuid());
        table = (await (await client.GetAsync("activity?displayType=table&Search=ALPHA")).Body()).GetProperty("data").GetProperty("responseTable");
        Assert.Equal("Open views", Assert.Single(Rows(table)).GetProperty("status").GetProperty("name").GetString());

        var byStatus = (await (await client.GetAsync($"activity/get-activities-by-status/{s.StatusId}")).Body()).GetProperty("data");
        Assert.Equal("Alpha call", Assert.Single(byStatus.GetProperty("data").EnumerateArray()).GetProperty("name").GetString());
        byStatus = (await (await client.GetAsync($"activity/get-activities-by-status/{Guid.Empty}")).Body()).GetProperty("data");
        Assert.Equal("Without Status", Assert.Single(byStatus.GetProperty("data").EnumerateArray()).GetProperty("status").GetProperty("name").GetString());

        var alpha = ActivityId(userId, "Alpha call");
        var one = await client.GetAsync($"activity/get-activities/{alpha}");
        Assert.Equal(HttpStatusCode.OK, one.StatusCode);
        Assert.Equal(s.DealId, (await one.Body()).GetProperty("data").GetProperty("deal").GetProperty("id").GetGuid());

        Assert.Contains(ActivityLog(alpha), t => t!.Contains("Created new activity"));
        Assert.Equal(2, DealLog(s.DealId).Count(t => t!.Contains("Alpha call") || t.Contains("Beta call")));

        var log = (await (await client.GetAsync($"activity/log/{alpha}")).Body()).GetProperty("data");
        Assert.Contains("Alpha call", Assert.Single(log.EnumerateArray()).GetProperty("text").GetString());

        // The activities of a deleted pipeline are listed no more.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"pipelines/{s.PipelineId}")).StatusCode);
        table = (await (await client.GetAsync("activity?displayType=table")).Body()).GetProperty("data").GetProperty("responseTable");
        Assert.Equal(0, table.GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task ARepeatWithoutEndOnADealWithoutAmountIsCreatedAndListed()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "optional");
        factory.Use(ctx => { ctx.Deals.Find(s.DealId)!.Amount = null; return ctx.SaveChanges(); });
        var res = await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "Open end", activityTypeId = s.TypeId.ToString(), dealId = s.DealId.ToString(), priority = 1, isRepeat = true });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);

        var table = await client.GetAsync("activity?displayType=table");
        Assert.Equal(HttpStatusCode.OK, table.StatusCode);
        var row = Assert.Single(Rows((await table.Body()).GetProperty("data").GetProperty("responseTable")));
        Assert.Equal("", row.GetProperty("relatedTo").GetProperty("amount").GetString());

        // A repeat made in New York lists each of its days there, the first one too.
        var york = factory.SignedClient(out var yorkId, "America/New_York");
        var y = Seed(yorkId, "york");
        Assert.Equal(HttpStatusCode.OK, (await york.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "Daily", activityTypeId = y.TypeId.ToString(), priority = 1, isRepeat = true, repeatType = 0, repeatUntil = "2030-01-17" })).StatusCode);
        var days = Rows((await (await york.GetAsync("activity?displayType=table")).Body()).GetProperty("data").GetProperty("responseTable")).Select(r => r.GetProperty("closingDate").GetString()).Order();
        Assert.Equal(["2030-01-15", "2030-01-16", "2030-01-17"], days);
    }

    [Fact]
    public async Task UpdateStatusChangesAndDeletesAreLogged()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "changes");
        await client.PostAsJsonAsync("activity", NewActivity(s, "Gamma visit", s.StatusId));
        var id = ActivityId(userId, "Gamma visit");

        var update = new { date = "2030-03-01", name = "Gamma visit moved", activityTypeId = s.TypeId.ToString(), activityStatusId = s.StatusId.ToString(), DealId = s.DealId.ToString(), setTimeAndDuration = true, startTime = "09:30", endTime = "10:00" };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"activity/{id}", update)).StatusCode);
        Assert.Equal(new TimeOnly(9, 30), factory.Use(ctx => ctx.Activities.Single(a => a.Id == id).StartTime));
        Assert.Contains(DealLog(s.DealId), t => t!.Contains("Deal updated") && t.Contains("Gamma visit moved"));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"activity/update-status/{id}?statusId={s.OtherStatusId}", null)).StatusCode);
        Assert.Equal(s.OtherStatusId, factory.Use(ctx => ctx.Activities.Single(a => a.Id == id).ActivityStatusId));
        Assert.Equal(3, ActivityLog(id).Count);

        // Deleting a status moves its activities to the status given, or to none.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/delete-activity-status/{s.OtherStatusId}?statusId={s.StatusId}")).StatusCode);
        Assert.Equal(s.StatusId, factory.Use(ctx => ctx.Activities.Single(a => a.Id == id).ActivityStatusId));
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/delete-activity-status/{s.StatusId}")).StatusCode);
        Assert.Null(factory.Use(ctx => ctx.Activities.Single(a => a.Id == id).ActivityStatusId));
        Assert.False(factory.Use(ctx => ctx.ActivityStatuses.Any(a => a.Id == s.StatusId || a.Id == s.OtherStatusId)));

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/delete/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"activity/get-activities/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"activity/delete/{id}")).StatusCode);
        Assert.Empty(ActivityLog(id));
    }

    [Fact]
    public async Task InvalidActivitiesAreRefused()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "invalid");
        var unknown = Guid.NewGuid().ToString();
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "x", activityTypeId = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "x", activityTypeId = "not-an-id" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "x", activityTypeId = s.TypeId.ToString(), dealId = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "x", activityTypeId = s.TypeId.ToString(), activityStatusId = unknown })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("activity", new { date = "2030-01-15", name = "x", activityTypeId = s.TypeId.ToString(), setTimeAndDuration = true, endTime = "10:00" })).StatusCode);
        Assert.False(factory.Use(ctx => ctx.Activities.Any(a => a.UserId == userId)));

        var wrongView = await (await client.GetAsync("activity?displayType=list")).Body();
        Assert.Equal(409, wrongView.GetProperty("statusCode").GetInt32());
    }

    [Fact]
    public async Task DropDownsListTheAccountsPipelinesDealsUsersAndTeams()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "ddl");
        factory.Use(ctx =>
        {
            ctx.Add(new User { Name = "Member ddl", Email = $"{Guid.NewGuid():N}@test.local", Status = "Active", ParentId = userId });
            ctx.Add(new Team { Name = "Team ddl", UserId = userId });
            return ctx.SaveChanges();
        });

        var pipelines = (await (await client.GetAsync("activity/get-pipelines-deals-DDL")).Body()).GetProperty("data");
        var pipeline = Assert.Single(pipelines.EnumerateArray());
        Assert.Equal(s.PipelineId, pipeline.GetProperty("id").GetGuid());
        Assert.Equal(s.DealId, Assert.Single(pipeline.GetProperty("deals").EnumerateArray()).GetProperty("id").GetGuid());

        var usersTeams = (await (await client.GetAsync("activity/get-users-teams-DDL")).Body()).GetProperty("data");
        Assert.Equal("Member ddl", Assert.Single(usersTeams.GetProperty("users").EnumerateArray()).GetProperty("name").GetString());
        Assert.Equal("Team ddl", Assert.Single(usersTeams.GetProperty("teams").EnumerateArray()).GetProperty("name").GetString());
    }

    [Fact]
    public async Task NotesAndTasksAreAddedListedEditedAndDeleted()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "notes");
        await client.PostAsJsonAsync("activity", NewActivity(s, "Delta call", null));
        var id = ActivityId(userId, "Delta call");

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity/note", new { ActivityId = id.ToString(), Note = "Asked for a quote" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity/note", new { ActivityId = id.ToString(), Note = "Sent the brochure" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("activity/note", new { ActivityId = Guid.NewGuid().ToString(), Note = "Lost" })).StatusCode);
        var notes = Rows((await (await client.GetAsync($"activity/note/{id}?search=QUOTE")).Body()).GetProperty("data"));
        var note = Assert.Single(notes).GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"activity/note/{note}", new { Note = "Asked for a new quote" })).StatusCode);
        notes = Rows((await (await client.GetAsync($"activity/note/{id}?sortBy=1&PageSize=1")).Body()).GetProperty("data"));
        Assert.Equal("Asked for a new quote", Assert.Single(notes).GetProperty("note").GetString());
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/note/{note}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"activity/note/{note}", new { Note = "Gone" })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity/task", new { Name = "Prepare slides", ActivityId = id.ToString() })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("activity/task", new { Name = "Book room", ActivityId = id.ToString() })).StatusCode);
        var tasks = Rows((await (await client.GetAsync($"activity/task/{id}?sortBy=1")).Body()).GetProperty("data"));
        Assert.Equal(["Book room", "Prepare slides"], tasks.Select(t => t.GetProperty("name").GetString()));
        var task = tasks[0].GetProperty("id").GetGuid();
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"activity/task/{task}", new { Name = "Book room", IsChecked = true })).StatusCode);
        Assert.True(factory.Use(ctx => ctx.ActivityTasks.Single(t => t.Id == task).IsChecked));
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/task/{task}")).StatusCode);
        tasks = Rows((await (await client.GetAsync($"activity/task/{id}?search=room")).Body()).GetProperty("data"));
        Assert.Empty(tasks);

        var log = ActivityLog(id);
        Assert.Equal(4, log.Count(t => t!.Contains("note")));
        Assert.Equal(4, log.Count(t => t!.Contains("task")));
    }

    [Fact]
    public async Task AttachmentsAreUploadedListedDownloadedReplacedAndDeleted()
    {
        var client = factory.SignedClient(out var userId);
        var s = Seed(userId, "files");
        await client.PostAsJsonAsync("activity", NewActivity(s, "Epsilon demo", null));
        var id = ActivityId(userId, "Epsilon demo");
        var name = $"agenda-{Guid.NewGuid():N}.bin";
        var bytes = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();

        MultipartFormDataContent Form(byte[] content, string fileName) => new()
        {
            { new StringContent(id.ToString()), "ActivityId" },
            { new StringContent("Agenda"), "Description" },
            { new ByteArrayContent(content), "File", fileName }
        };

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("activity/attachment", Form(bytes, name))).StatusCode);
        var rows = Rows((await (await client.GetAsync($"activity/attachment/{id}?search=AGENDA&sortBy=Max")).Body()).GetProperty("data"));
        var row = Assert.Single(rows);
        Assert.Equal(3000, row.GetProperty("fileSize").GetInt64());
        var attachment = row.GetProperty("id").GetGuid();

        var url = (await (await client.GetAsync($"activity/attachment/download/{attachment}")).Body()).GetProperty("data").GetString();
        Assert.Equal(bytes, await new HttpClient().GetByteArrayAsync(url));

        var replacement = new byte[] { 1, 2, 3 };
        var newName = $"agenda-{Guid.NewGuid():N}.txt";
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"activity/attachment?Id={attachment}", Form(replacement, newName))).StatusCode);
        url = (await (await client.GetAsync($"activity/attachment/download/{attachment}")).Body()).GetProperty("data").GetString();
        Assert.Equal(replacement, await new HttpClient().GetByteArrayAsync(url));

        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"activity/attachment?Id={attachment}&ActivityId={Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"activity/attachment?Id={attachment}&ActivityId={id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"activity/attachment/{id}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"activity/attachment/download/{attachment}")).StatusCode);
        Assert.Equal(3, ActivityLog(id).Count(t => t!.Contains("attachment")));
    }
}
