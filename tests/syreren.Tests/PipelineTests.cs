using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using syreren.Models;

namespace syreren.Tests;

[Collection("api")]
public class PipelineTests(ApiFactory factory)
{
    private static async Task<Guid> Create(HttpClient client, string name, object? teamIds = null)
    {
        var res = await client.PostAsJsonAsync("pipelines", new
        {
            Name = name,
            Boards = new[] { new { index = 1, Name = "New", Color = "red", BoardType = 1 }, new { index = 2, Name = "Won", Color = "green", BoardType = 2 } },
            TeamIds = teamIds ?? Array.Empty<Guid>(),
            UserIds = Array.Empty<Guid>()
        });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        return (await List(client)).Single(p => p.GetProperty("name").GetString() == name).GetProperty("id").GetGuid();
    }

    private static async Task<List<JsonElement>> List(HttpClient client) =>
        (await (await client.GetAsync("pipelines")).Body()).GetProperty("data").EnumerateArray().ToList();

    private Board[] Boards(Guid pipelineId) =>
        factory.Use(ctx => ctx.Boards.Where(b => b.PipelineId == pipelineId).OrderBy(b => b.Index).ToArray());

    private Guid AddDeal(Guid userId, Guid boardId, DateTime? createdAt = null) => factory.Use(ctx =>
    {
        var deal = new Deal { Name = $"D-{Guid.NewGuid():N}", UserId = userId, BoardId = boardId, ClosingDate = DateTime.Now };
        if (createdAt is not null) deal.CreatedAt = createdAt.Value;
        ctx.Deals.Add(deal);
        ctx.SaveChanges();
        return deal.Id;
    });

    [Fact]
    public async Task CreatedPipelineIsListedAndShownAsGridTableAndCounts()
    {
        var client = factory.SignedClient(out var userId);
        var id = await Create(client, $"Sales {Guid.NewGuid():N}");
        var boards = Boards(id);
        Assert.Equal(new[] { "New", "Won" }, boards.Select(b => b.Name));
        AddDeal(userId, boards[0].Id, new DateTime(2024, 1, 2, 3, 4, 0));

        var grid = (await (await client.GetAsync($"pipelines/{id}")).Body()).GetProperty("data");
        Assert.Equal(1, grid.GetProperty("responseGrid").GetProperty("boards")[0].GetProperty("dealCount").GetInt32());

        var table = (await (await client.GetAsync($"pipelines/{id}?displayType=table")).Body()).GetProperty("data");
        Assert.Equal(1, table.GetProperty("paginationData").GetProperty("totalCount").GetInt32());
        var row = Assert.Single(table.GetProperty("responseTable").EnumerateArray());
        Assert.Equal(boards[0].Id, row.GetProperty("boardId").GetGuid());
        Assert.StartsWith("2024-01-02", row.GetProperty("formattedCreatedAt").GetString());

        var counts = await (await client.GetAsync($"pipelines/get-activities-count/{id}")).Body();
        Assert.Equal(1, counts.GetProperty("data").GetProperty("without").GetInt32());
        Assert.Equal(409, (await (await client.GetAsync($"pipelines/{id}?displayType=kanban")).Body()).GetProperty("statusCode").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"pipelines/{Guid.NewGuid()}")).StatusCode);

        // The closing date is shown in the user's zone once: 15:00 UTC is 20:00 the same day in Karachi.
        var karachi = factory.SignedClient(out var karachiId, "Asia/Karachi");
        var karachiPipeline = await Create(karachi, $"Karachi {Guid.NewGuid():N}");
        factory.Use(ctx => { ctx.Deals.Find(AddDeal(karachiId, Boards(karachiPipeline)[0].Id))!.ClosingDate = new DateTime(2024, 1, 2, 15, 0, 0); return ctx.SaveChanges(); });
        var karachiRow = (await (await karachi.GetAsync($"pipelines/{karachiPipeline}?displayType=table")).Body()).GetProperty("data").GetProperty("responseTable")[0];
        Assert.Equal("2024-01-02", karachiRow.GetProperty("closingDate").GetString());

        // The table's total counts only the deals under the filter.
        factory.Use(ctx => { ctx.Deals.Find(AddDeal(userId, boards[0].Id))!.ClosingDate = DateTime.Now.AddYears(1); return ctx.SaveChanges(); });
        table = (await (await client.GetAsync($"pipelines/{id}?displayType=table&filter=ClosingThisMonth")).Body()).GetProperty("data");
        Assert.Equal(1, table.GetProperty("paginationData").GetProperty("totalCount").GetInt32());
        // And only the deals the search finds.
        table = (await (await client.GetAsync($"pipelines/{id}?displayType=table&searchBy=name&searchQuery=no-such-deal")).Body()).GetProperty("data");
        Assert.Equal(0, table.GetProperty("paginationData").GetProperty("totalCount").GetInt32());

        // Team and user lists may be left out.
        var bare = await client.PostAsJsonAsync("pipelines", new { Name = $"Bare {Guid.NewGuid():N}", Boards = Array.Empty<object>() });
        Assert.Equal(HttpStatusCode.OK, bare.StatusCode);
    }

    [Fact]
    public async Task PipelineIsUpdatedPinnedOrderedClonedAndDeleted()
    {
        var client = factory.SignedClient(out var userId);
        var name = $"Ops {Guid.NewGuid():N}";
        var id = await Create(client, name);
        var boards = Boards(id);

        var res = await client.PutAsJsonAsync($"pipelines/{id}", new
        {
            PipelineId = id,
            Name = name + "x",
            Boards = new object[] { new { boards[0].Id, Name = "Lead", index = 1, Color = "blue" }, new { Id = Guid.Empty, Name = "Offer", index = 2, Color = "grey" } },
            TeamIds = Array.Empty<Guid>(),
            UserIds = Array.Empty<Guid>()
        });
        Assert.Equal(HttpStatusCode.OK, res.StatusCode);
        Assert.Equal(new[] { "Lead", "Offer" }, Boards(id).Select(b => b.Name));
        // A board that holds a deal is not dropped, and the deal stands.
        var deal = AddDeal(userId, Boards(id)[1].Id);
        var drop = await client.PutAsJsonAsync($"pipelines/{id}", new { PipelineId = id, Name = name + "x", Boards = new object[] { new { boards[0].Id, Name = "Lead", index = 1, Color = "blue" } }, TeamIds = Array.Empty<Guid>(), UserIds = Array.Empty<Guid>() });
        Assert.Equal(HttpStatusCode.InternalServerError, drop.StatusCode);
        Assert.Equal(Boards(id)[1].Id, factory.Use(ctx => ctx.Deals.Single(d => d.Id == deal).BoardId));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("pipelines/edit-pin", new { PipelineId = id, IsPin = true })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync($"pipelines/update-pipeline-index?pipelineId={id}&index=7", null)).StatusCode);
        var listed = (await List(client)).Single(p => p.GetProperty("id").GetGuid() == id);
        Assert.True(listed.GetProperty("isPin").GetBoolean());
        Assert.Equal(7, listed.GetProperty("index").GetInt32());

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"pipelines/clone/{id}", null)).StatusCode);
        var clone = (await List(client)).Single(p => p.GetProperty("name").GetString() == name + "x- cloned").GetProperty("id").GetGuid();
        Assert.Equal(new[] { "Lead", "Offer" }, Boards(clone).Select(b => b.Name));

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"pipelines/{id}")).StatusCode);
        Assert.DoesNotContain(await List(client), p => p.GetProperty("id").GetGuid() == id);

        // Updating twice with the same team leaves a child pipeline one link to it.
        var parent = await Create(client, name);
        var team = factory.Use(ctx => { var t = new Team { Name = name, UserId = userId }; ctx.Add(t); ctx.Pipelines.Add(new Pipeline { Name = name + " child", UserId = userId, ParentId = parent }); ctx.SaveChanges(); return t.Id; });
        for (var i = 0; i < 2; i++)
            Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"pipelines/{parent}", new { PipelineId = parent, Name = name, Boards = Array.Empty<object>(), TeamIds = new[] { team }, UserIds = Array.Empty<Guid>() })).StatusCode);
        Assert.Equal(1, factory.Use(ctx => ctx.PipelineTeams.Count(t => t.Pipeline!.ParentId == parent)));
    }

    [Fact]
    public async Task BoardsAreRenamedReorderedClonedWithChosenDealsAndDeletedMovingDeals()
    {
        var client = factory.SignedClient(out var userId);
        var id = await Create(client, $"Boards {Guid.NewGuid():N}");
        var (fresh, won) = (Boards(id)[0].Id, Boards(id)[1].Id);
        var kept = AddDeal(userId, fresh);
        AddDeal(userId, fresh);

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("pipelines/update-board", new { Id = fresh, Name = "Lead", Color = "blue" })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PutAsJsonAsync("pipelines/update-board", new { Id = fresh, Name = "Won", Color = "blue" })).StatusCode);

        var moved = await client.PutAsJsonAsync($"pipelines/{id}/board-positions", new { Boards = new[] { new { BoardId = fresh, BoardIndex = 2 }, new { BoardId = won, BoardIndex = 1 } } });
        Assert.Equal(HttpStatusCode.NoContent, moved.StatusCode);
        Assert.Equal(new[] { won, fresh }, Boards(id).Select(b => b.Id));

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("pipelines/board-clone", new { boardId = fresh, dealIds = new[] { kept } })).StatusCode);
        var copy = Assert.Single(Boards(id), b => b.Name == "Lead- cloned");
        Assert.Equal(3, copy.Index);
        Assert.Equal(1, factory.Use(ctx => ctx.Deals.Count(d => d.BoardId == copy.Id)));

        factory.Use(ctx => { ctx.Deals.Find(AddDeal(userId, won))!.MovedFromId = fresh; return ctx.SaveChanges(); });
        // Another account can neither rename nor delete the board.
        var stranger = factory.SignedClient();
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.PutAsJsonAsync("pipelines/update-board", new { Id = fresh, Name = "Taken", Color = "blue" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await stranger.DeleteAsync($"pipelines/board-delete?deleteBoardId={fresh}&moveToBoardId={won}")).StatusCode);
        var reasonId = factory.Use(ctx => { var r = new Reason { Title = "Lost", Remarks = "", UserId = userId }; ctx.Add(r); ctx.SaveChanges(); return r.Id; });
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"pipelines/board-delete?deleteBoardId={fresh}&moveToBoardId={won}&ReasonId={reasonId}")).StatusCode);
        Assert.Equal(new[] { won, copy.Id }, Boards(id).Select(b => b.Id));
        Assert.Equal(new[] { 1, 2 }, Boards(id).Select(b => b.Index));
        Assert.Equal(2, factory.Use(ctx => ctx.Deals.Count(d => d.BoardId == won && d.DealReasons!.Any(r => r.ReasonId == reasonId))));
    }

    [Fact]
    public async Task PipelineBoardsAreListedReadRenamedAndDeleted()
    {
        var client = factory.SignedClient(out var userId);
        var id = await Create(client, $"PB {Guid.NewGuid():N}");
        var list = (await (await client.GetAsync($"pipeline-boards/{id}")).Body()).GetProperty("data");
        Assert.Equal(2, list.GetArrayLength());
        var board = list[0].GetProperty("id").GetGuid();
        var deal = AddDeal(userId, list[1].GetProperty("id").GetGuid());
        Assert.Equal(HttpStatusCode.InternalServerError, (await client.DeleteAsync($"pipeline-boards/{list[1].GetProperty("id").GetGuid()}")).StatusCode);
        Assert.True(factory.Use(ctx => ctx.Deals.Any(d => d.Id == deal)));

        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"pipeline-boards/{board}", new { Id = board, Name = "Qualified" })).StatusCode);
        var one = await (await client.GetAsync($"pipeline-boards/get-board/{board}")).Body();
        Assert.Equal("Qualified", one.GetProperty("data").GetProperty("name").GetString());
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"pipeline-boards/{board}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"pipeline-boards/get-board/{board}")).StatusCode);
    }

    [Fact]
    public async Task ConflictsAndForeignBoardsAreRefusedAndSharedTeamsAreListedByTeamId()
    {
        var client = factory.SignedClient(out var userId);
        var name = $"Team {Guid.NewGuid():N}";
        var teamId = factory.Use(ctx =>
        {
            var team = new Team { Name = name, UserId = userId };
            ctx.UserTeams.Add(new UserTeam { Team = team, UserId = userId });
            ctx.SaveChanges();
            return team.Id;
        });
        var id = await Create(client, name, new[] { teamId });
        var other = await Create(client, name + "2");

        var both = await client.PostAsJsonAsync("pipelines", new { Name = "x" + name, Boards = Array.Empty<object>(), TeamIds = new[] { teamId }, UserIds = new[] { userId } });
        Assert.Equal(HttpStatusCode.Conflict, both.StatusCode);
        var again = await client.PostAsJsonAsync("pipelines", new { Name = name, Boards = Array.Empty<object>(), TeamIds = Array.Empty<Guid>(), UserIds = Array.Empty<Guid>() });
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);

        var foreign = await client.PutAsJsonAsync($"pipelines/{id}/board-positions", new { Boards = new[] { new { BoardId = Boards(id)[0].Id, BoardIndex = 2 }, new { BoardId = Boards(other)[0].Id, BoardIndex = 1 } } });
        Assert.Equal(HttpStatusCode.Conflict, foreign.StatusCode);
        Assert.Equal(1, Boards(id)[0].Index);

        var ddl = (await (await client.GetAsync($"pipelines/pipeline-teams-DDL/{id}")).Body()).GetProperty("data");
        Assert.Equal(name, Assert.Single(ddl.EnumerateArray()).GetProperty("teamName").GetString());
        var listed = (await List(client)).Single(p => p.GetProperty("id").GetGuid() == id);
        Assert.Equal(teamId, Assert.Single(listed.GetProperty("teams").EnumerateArray()).GetProperty("teamId").GetGuid());
    }
}
