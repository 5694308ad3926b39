using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Reflection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using syreren.Models;
using syreren.ServiceWorkers;
using syreren.Utils.Enums;

namespace syreren.Tests;

/// <summary>
/// Email analytics and the Outlook workers against the identity + Graph stand-in
/// (stubs/outside with stubs/outside/mailboxes.json): Ava's, Ben's and Cy's mailboxes hold inbox and
/// sent messages on 2025-03-10 and 2025-03-11.
/// </summary>
[Collection("api")]
public class EmailAnalyticsTests(ApiFactory factory)
{
    private static readonly object Period = new { StartDate = "2025-03-10T00:00:00Z", EndDate = "2025-03-11T23:59:59Z" };

    private Guid AddMailbox(Guid userId, string address, string accessToken, string refreshToken = "", bool connected = true) => factory.Use(ctx =>
    {
        var email = new Email { UserId = userId, UserEmail = address, EmailServiceProvider = "Outlook", AccessToken = accessToken, RefreshToken = refreshToken, IsConnected = connected, AccessType = EmailAccessType.Personal, Password = "", SMTPServer = "", IMAPServer = "" };
        ctx.Emails.Add(email);
        ctx.SaveChanges();
        return email.Id;
    });

    // A signed owner with both stand-in mailboxes connected and 24 not-responded hours.
    private HttpClient OwnerWithMailboxes(out Guid ava, out Guid ben)
    {
        var client = factory.SignedClient(out var userId);
        factory.Use(ctx => { ctx.UserSettings.Single(s => s.UserId == userId).NotRespondedHours = 24; return ctx.SaveChanges(); });
        ava = AddMailbox(userId, "ava.sales@standin.local", "ava-access-1");
        ben = AddMailbox(userId, "ben.support@standin.local", "ben-access-1");
        return client;
    }

    private static async Task<System.Text.Json.JsonElement> Data(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (await response.Body()).GetProperty("data");
    }

    [Fact]
    public async Task Accounts_list_the_callers_mailboxes()
    {
        var client = OwnerWithMailboxes(out var ava, out _);
        var data = await Data(await client.GetAsync("email-analytics/accounts"));
        var personal = data.GetProperty("personalAccounts").EnumerateArray().ToList();
        Assert.Equal(2, personal.Count);
        Assert.Contains(personal, a => a.GetProperty("id").GetGuid() == ava && a.GetProperty("type").GetString() == "Personal");
        Assert.Empty(data.GetProperty("sharedAccounts").EnumerateArray());
    }

    [Fact]
    public async Task Counts_and_kpis_match_the_mailboxes_over_the_period()
    {
        var client = OwnerWithMailboxes(out var ava, out _);

        var counts = await Data(await client.PostAsJsonAsync("email-analytics/counts", Period));
        Assert.Equal((11, 5, 6, 3, 3, 3, 2), (counts.GetProperty("totalEmailCount").GetInt32(), counts.GetProperty("sentEmailCount").GetInt32(), counts.GetProperty("receivedEmailCount").GetInt32(),
            counts.GetProperty("readCount").GetInt32(), counts.GetProperty("unreadCount").GetInt32(), counts.GetProperty("repliedCount").GetInt32(), counts.GetProperty("notRepliedCount").GetInt32()));

        var avaOnly = await Data(await client.PostAsJsonAsync("email-analytics/counts", new { AccountId = ava, StartDate = "2025-03-10T00:00:00Z", EndDate = "2025-03-11T23:59:59Z" }));
        Assert.Equal(7, avaOnly.GetProperty("totalEmailCount").GetInt32());

        var openClosed = await Data(await client.PostAsJsonAsync("email-analytics/open-closed-kpis", Period));
        Assert.Equal("[2,3]", openClosed.GetProperty("series").GetRawText());

        var responded = await Data(await client.PostAsJsonAsync("email-analytics/responded-not-responded-kpis", Period));
        Assert.Equal("[2,3]", responded.GetProperty("series").GetRawText());

        var all = await Data(await client.PostAsJsonAsync("email-analytics/all-email-counts", Period));
        Assert.Equal(7, all.EnumerateArray().Single(m => m.GetProperty("id").GetGuid() == ava).GetProperty("totalEmailCount").GetInt32());
        Assert.Equal(4, all.EnumerateArray().Single(m => m.GetProperty("id").GetGuid() != ava).GetProperty("totalEmailCount").GetInt32());

        var top = (await Data(await client.PostAsJsonAsync("email-analytics/email-analysis", Period))).EnumerateArray().ToList();
        Assert.Equal(("client1@customer.test", 5, 2), (top[0].GetProperty("emailAddress").GetString(), top[0].GetProperty("totalEmailCount").GetInt32(), top[0].GetProperty("sentEmailCount").GetInt32()));
        Assert.Equal(("client2@customer.test", 3), (top[1].GetProperty("emailAddress").GetString(), top[1].GetProperty("totalEmailCount").GetInt32()));
        Assert.Equal(5, top.Count);
    }

    [Fact]
    public async Task Associated_accounts_and_interactions_read_each_mailbox()
    {
        var client = OwnerWithMailboxes(out var ava, out var ben);

        var associated = await Data(await client.PostAsJsonAsync("email-analytics/associated-accounts", Period));
        Assert.Equal(2, associated.GetArrayLength());

        var interactions = (await Data(await client.PostAsJsonAsync("email-analytics/interactions", Period))).EnumerateArray().ToList();
        var avaRow = interactions.Single(i => i.GetProperty("id").GetGuid() == ava);
        var benRow = interactions.Single(i => i.GetProperty("id").GetGuid() == ben);
        // Sent is the sent items' @odata.count; received counts inbox conversations.
        Assert.Equal(("3", "3", "6", "1", "2"), (avaRow.GetProperty("sentEmailCount").GetString(), avaRow.GetProperty("receivedEmailCount").GetString(), avaRow.GetProperty("totalEmailCount").GetString(),
            avaRow.GetProperty("closedEmailCount").GetString(), avaRow.GetProperty("openEmailCount").GetString()));
        Assert.Equal(("2", "2", "4"), (benRow.GetProperty("sentEmailCount").GetString(), benRow.GetProperty("receivedEmailCount").GetString(), benRow.GetProperty("totalEmailCount").GetString()));
        // Replies count within a conversation: a-c2 and b-c1 end on the owner's unanswered message.
        Assert.Equal(("21:00:00", "00:00:00"), (avaRow.GetProperty("emailResponseTime").GetString(), benRow.GetProperty("emailResponseTime").GetString()));

        // An average of a day or more keeps its hours.
        var cy = factory.SignedClient(out var cyUser);
        AddMailbox(cyUser, "cy.accounts@standin.local", "cy-access-1");
        Assert.Equal("26:00:00", (await Data(await cy.PostAsJsonAsync("email-analytics/interactions", Period)))[0].GetProperty("emailResponseTime").GetString());
    }

    [Fact]
    public async Task Without_a_connected_mailbox_the_analytics_answer_404()
    {
        var client = factory.SignedClient(out var userId);
        AddMailbox(userId, "ava.sales@standin.local", "ava-access-1", connected: false);
        factory.SignedClient(out var otherUserId);
        var other = AddMailbox(otherUserId, "ben.support@standin.local", "ben-access-1");

        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("email-analytics/counts", Period)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("email-analytics/open-closed-kpis", new { AccountId = other })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("email-analytics/generate-reports", Period)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"email-analytics/download-generated-reports/{Guid.NewGuid()}")).StatusCode);
    }

    [Fact]
    public async Task A_generated_report_is_listed_and_downloads_as_a_pdf_of_both_accounts()
    {
        var client = OwnerWithMailboxes(out _, out _);

        var id = (await Data(await client.PostAsJsonAsync("email-analytics/generate-reports", Period))).GetGuid();
        var rows = factory.Use(ctx => ctx.Set<EmailReport>().Where(r => r.RequestedReportId == id).OrderBy(r => r.AccountEmail).ToList());
        Assert.Equal(("ava.sales@standin.local", "7", "1", "2", "15:30:00"), (rows[0].AccountEmail, rows[0].TotalEmailCount, rows[0].RespondedCount, rows[0].NotRespondedCount, rows[0].AvgResponseTime));
        Assert.Equal(("ben.support@standin.local", "4", "1", "1"), (rows[1].AccountEmail, rows[1].TotalEmailCount, rows[1].ClosedCount, rows[1].OpenedCount));

        var listed = await Data(await client.GetAsync("email-analytics/get-generated-reports"));
        Assert.Contains(listed.EnumerateArray(), r => r.GetProperty("id").GetGuid() == id);

        Assert.Equal(HttpStatusCode.NotFound, (await factory.SignedClient().GetAsync($"email-analytics/download-generated-reports/{id}")).StatusCode);

        // A team member's report is listed to the member, and its average keeps hours past a day.
        var member = factory.SignedClient(out var memberId);
        factory.SignedClient(out var parentId);
        factory.Use(ctx => { ctx.Users.Find(memberId)!.ParentId = parentId; return ctx.SaveChanges(); });
        AddMailbox(memberId, "cy.accounts@standin.local", "cy-access-1");
        var memberReport = (await Data(await member.PostAsJsonAsync("email-analytics/generate-reports", Period))).GetGuid();
        Assert.Equal("26:00:00", factory.Use(ctx => ctx.Set<EmailReport>().Single(r => r.RequestedReportId == memberReport).AvgResponseTime));
        Assert.Contains((await Data(await member.GetAsync("email-analytics/get-generated-reports"))).EnumerateArray(), r => r.GetProperty("id").GetGuid() == memberReport);

        var url = (await Data(await client.GetAsync($"email-analytics/download-generated-reports/{id}"))).GetString();
        var pdf = await new HttpClient().GetByteArrayAsync(url);
        Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }

    private static Task Pass(object worker, string name) =>
        (Task)worker.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(worker, null)!;

    [Fact]
    public async Task Workers_renew_tokens_and_send_due_drafts()
    {
        var configuration = factory.Services.GetRequiredService<IConfiguration>();
        factory.SignedClient(out var userId);
        // Its token is dead and its refresh refused: the workers go on with the other mailboxes.
        AddMailbox(userId, "gone@standin.local", "expired-token", "expired-refresh");
        // Not connected, so the scheduled worker leaves it alone until the refresh connects it.
        var ben = AddMailbox(userId, "ben.support@standin.local", "stale-token", "ben-refresh-1", connected: false);
        AddMailbox(userId, "ava.sales@standin.local", "ava-access-1", "ava-refresh-1");

        await Pass(new EmailWorker(NullLogger<EmailWorker>.Instance, factory.Services, configuration), "RefreshToken");
        var renewed = factory.Use(ctx => ctx.Emails.Single(e => e.Id == ben));
        Assert.NotEqual("stale-token", renewed.AccessToken);
        Assert.NotEqual("ben-refresh-1", renewed.RefreshToken);
        Assert.True(renewed.IsConnected);

        using var graph = new HttpClient();
        graph.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", renewed.AccessToken);
        var me = await (await graph.GetAsync($"{configuration["AzureAd:GRAPH_BASE_URL"]}/me")).Body();
        Assert.Equal("ben.support@standin.local", me.GetProperty("mail").GetString());

        await Pass(new ScheduledEmailWorker(NullLogger<ScheduledEmailWorker>.Instance, factory.Services, configuration), "SendScheduledEmailMessages");
        graph.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", "ava-access-1");
        async Task<List<string>> Ids(string folder) => (await (await graph.GetAsync($"{configuration["AzureAd:GRAPH_BASE_URL"]}/me/mailFolders/{folder}/messages?$top=100")).Body())
            .GetProperty("value").EnumerateArray().Select(m => m.GetProperty("id").GetString()!).ToList();
        Assert.Contains("a-draft-due", await Ids("sentitems"));
        Assert.Equal(new[] { "a-draft-later", "a-draft-plain" }, await Ids("drafts"));
    }
}
