using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Utils.DataStrucUtils.CollectionsHelper.Tuples;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Message = Microsoft.Graph.Models.Message;

namespace syreren.Repositories.Analytics.ModuleAnalytics;

public partial class EmailAnalyticRepo : IEmailAnalyticRepo
{
    /// <summary>
    /// One mailbox over the period. A conversation of the inbox is replied when the mailbox sent a
    /// message in it after the first one received; it is responded when that reply came within the
    /// user's not-responded hours, and not responded when the reply came later or, without a reply,
    /// those hours have passed.
    /// </summary>
    private record MailboxCounts(Email Mailbox, List<Message> Inbox, List<Message> Sent, int Replied, int NotReplied, int Responded, int NotResponded, TimeSpan ReplyTime)
    {
        public int Read => Inbox.Count(message => message.IsRead == true);
        public int Unread => Inbox.Count - Read;
        public int Total => Inbox.Count + Sent.Count;
    }

    public Task<ResponseType> GetEmailCountAsync(CounterEmailAnalyticDto dto) =>
        WithMailboxCountsAsync(dto, dto.AccountId, "Email counts fetched successfully!", counts => new
        {
            TotalEmailCount = counts.Sum(count => count.Total),
            SentEmailCount = counts.Sum(count => count.Sent.Count),
            ReceivedEmailCount = counts.Sum(count => count.Inbox.Count),
            ReadCount = counts.Sum(count => count.Read),
            UnreadCount = counts.Sum(count => count.Unread),
            RepliedCount = counts.Sum(count => count.Replied),
            NotRepliedCount = counts.Sum(count => count.NotReplied)
        });

    public Task<ResponseType> GetRespondedNotRespondedAsync(CounterEmailAnalyticDto dto) =>
        WithMailboxCountsAsync(dto, dto.AccountId, "Responded not responded graph data fetched successfully!", counts =>
            new EnhancedTuple<string[], int[]>(new[] { "Responded", "Not Responded" }, new[] { counts.Sum(count => count.Responded), counts.Sum(count => count.NotResponded) }));

    /// <summary>
    /// The five addresses the mailboxes exchanged most messages with (senders of the inbox,
    /// recipients of the sent items).
    /// </summary>
    public Task<ResponseType> GetTopEmailAnalysisAsync(CounterEmailAnalyticDto dto) =>
        WithMailboxCountsAsync(dto, dto.AccountId, "Email analysis fetched successfully!", counts =>
            counts.SelectMany(count => count.Inbox.Select(message => (Address: message.From?.EmailAddress?.Address, Sent: false))
                    .Concat(count.Sent.SelectMany(message => (message.ToRecipients ?? new()).Select(recipient => (Address: recipient.EmailAddress?.Address, Sent: true)))))
                .Where(item => !string.IsNullOrEmpty(item.Address))
                .GroupBy(item => item.Address!.ToLower())
                .Select(group => new
                {
                    EmailAddress = group.Key,
                    SentEmailCount = group.Count(item => item.Sent),
                    ReceivedEmailCount = group.Count(item => !item.Sent),
                    TotalEmailCount = group.Count()
                })
                .OrderByDescending(item => item.TotalEmailCount)
                .ThenBy(item => item.EmailAddress)
                .Take(5)
                .ToList());

    public Task<ResponseType> GetAllEmailCountsAsync(CounterEmailAnalyticDto dto) =>
        WithMailboxCountsAsync(dto, dto.AccountId, "All email counts fetched successfully!", counts => counts.Select(count => new
        {
            count.Mailbox.Id,
            EmailAddress = count.Mailbox.UserEmail,
            TotalEmailCount = count.Total,
            SentEmailCount = count.Sent.Count,
            ReceivedEmailCount = count.Inbox.Count,
            ReadCount = count.Read,
            UnreadCount = count.Unread
        }).ToList());

    /// <summary>
    /// Writes a requested report with one row of counts for each connected mailbox of the caller.
    /// </summary>
    public async Task<ResponseType> GenerateEmailReportAsync(GenerateEmailAnalyticReportDto dto)
    {
        var response = new ResponseType();
        try
        {
            var (counts, fromDate, toDate) = await LoadMailboxCountsAsync(dto, null);
            if (counts.Count == 0)
            {
                response.StatusCode = 404;
                response.Message = "No emails found on the server!";
                return response;
            }

            var selectedAccounts = string.Join(", ", counts.Select(count => count.Mailbox.UserEmail));
            var requestedReport = new RequestedReport
            {
                FromDate = fromDate,
                ToDate = toDate,
                UserId = _jwtToken.ExtractUserId(),
                IsReportGenerated = true,
                SelectedAccounts = selectedAccounts,
                SelectedFilters = dto.StartDate != null && dto.EndDate != null ? "Custom" : dto.FilterBy.ToString(),
                Reports = new List<EmailReport>()
            };
            foreach (var count in counts)
            {
                var average = TimeSpan.FromTicks(count.Replied > 0 ? count.ReplyTime.Ticks / count.Replied : 0);
                // Opened and closed come from the same period, as the interactions do.
                var openClosed = (await GetOpenedClosedGraphDataAsync(new CounterEmailAnalyticDto { AccountId = count.Mailbox.Id, FilterBy = dto.FilterBy, StartDate = dto.StartDate, EndDate = dto.EndDate })).Data as EnhancedTuple<string[], int[]>;
                requestedReport.Reports.Add(new EmailReport
                {
                    AccountEmail = count.Mailbox.UserEmail,
                    SelectedAccounts = selectedAccounts,
                    TotalEmailCount = count.Total.ToString(),
                    SentEmailCount = count.Sent.Count.ToString(),
                    RepliedCount = count.Replied.ToString(),
                    NotRepliedCount = count.NotReplied.ToString(),
                    ReadCount = count.Read.ToString(),
                    UnreadCount = count.Unread.ToString(),
                    ClosedCount = (openClosed?.series[0] ?? 0).ToString(),
                    OpenedCount = (openClosed?.series[1] ?? 0).ToString(),
                    RespondedCount = count.Responded.ToString(),
                    NotRespondedCount = count.NotResponded.ToString(),
                    AvgResponseTime = $"{(int)average.TotalHours:00}:{average:mm\\:ss}"
                });
            }

            _dbContext.RequestedReports.Add(requestedReport);
            await _dbContext.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Report generated successfully!";
            response.Data = requestedReport.Id;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.Message;
        }

        return response;
    }

    private async Task<ResponseType> WithMailboxCountsAsync(EmailAnalyticDto dto, Guid? accountId, string message, Func<List<MailboxCounts>, object> shape)
    {
        var response = new ResponseType();
        try
        {
            var (counts, _, _) = await LoadMailboxCountsAsync(dto, accountId);
            if (counts.Count == 0)
            {
                response.StatusCode = 404;
                response.Message = "No emails found on the server!";
                return response;
            }

            response.StatusCode = 200;
            response.Message = message;
            response.Data = shape(counts);
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.Message;
        }

        return response;
    }

    /// <summary>
    /// Reads the inbox and sent items of the connected Outlook mailboxes the caller may use (their
    /// own, and the parent's shared ones), over StartDate–EndDate when both are given, else FilterBy.
    /// </summary>
    private async Task<(List<MailboxCounts> counts, DateTime fromDate, DateTime toDate)> LoadMailboxCountsAsync(EmailAnalyticDto dto, Guid? accountId)
    {
        var timezone = _jwtToken.ExtractTimezone();
        var authUserId = _jwtToken.ExtractUserId();
        var parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(authUserId);
        var setting = await _dbContext.UserSettings.FirstOrDefaultAsync(query => query.UserId == authUserId);
        var notRespondedHours = setting?.NotRespondedHours > 0 ? setting.NotRespondedHours : 72;

        var mailboxes = await _dbContext.Emails
            .Where(query => query.EmailServiceProvider.ToLower() == "outlook" && query.IsConnected == true && query.AccessToken != "" &&
                ((query.AccessType == EmailAccessType.Personal && query.UserId == authUserId) || (query.AccessType == EmailAccessType.Shared && query.UserId == parentId)) &&
                (accountId == null || query.Id == accountId))
            .ToListAsync();

        var timeRange = GetTimeRange(dto.FilterBy, timezone);
        var fromDate = dto.StartDate != null && dto.EndDate != null ? dto.StartDate.Value : timeRange.fromDate;
        var toDate = dto.StartDate != null && dto.EndDate != null ? dto.EndDate.Value : timeRange.toDate;
        var start = new DateTimeOffset(fromDate).ToString("o");
        var end = new DateTimeOffset(toDate).ToString("o");

        var counts = new List<MailboxCounts>();
        foreach (var mailbox in mailboxes)
        {
            var graphClient = GetGraphClient.Get(_configuration, mailbox.AccessToken);
            var inbox = await ListMessagesAsync(graphClient, "inbox", start, end);
            var sent = await ListMessagesAsync(graphClient, "sentItems", start, end);

            int replied = 0, notReplied = 0, responded = 0, notResponded = 0;
            var replyTime = TimeSpan.Zero;
            foreach (var thread in inbox.GroupBy(message => message.ConversationId))
            {
                var received = thread.Min(message => message.ReceivedDateTime)!.Value;
                var reply = sent.Where(message => message.ConversationId == thread.Key && message.ReceivedDateTime > received)
                    .Min(message => message.ReceivedDateTime);
                var waited = (reply ?? DateTimeOffset.UtcNow) - received;
                if (reply != null)
                {
                    replied++;
                    replyTime += waited;
                }
                else
                {
                    notReplied++;
                }

                if (reply != null && waited.TotalHours <= notRespondedHours)
                    responded++;
                else if (waited.TotalHours > notRespondedHours)
                    notResponded++;
            }

            counts.Add(new MailboxCounts(mailbox, inbox, sent, replied, notReplied, responded, notResponded, replyTime));
        }

        return (counts, fromDate, toDate);
    }

    private static async Task<List<Message>> ListMessagesAsync(GraphServiceClient graphClient, string folder, string start, string end)
    {
        var messages = await graphClient.Me.MailFolders[folder].Messages.GetAsync(requestConfiguration =>
        {
            requestConfiguration.QueryParameters.Filter = $"receivedDateTime ge {start} and receivedDateTime le {end}";
            requestConfiguration.QueryParameters.Select = ["from", "toRecipients", "isRead", "conversationId", "receivedDateTime"];
            requestConfiguration.QueryParameters.Top = 1000;
        });
        while (messages?.OdataNextLink != null)
        {
            var nextPage = await graphClient.Me.MailFolders[folder].Messages.WithUrl(messages.OdataNextLink).GetAsync();
            messages.Value!.AddRange(nextPage?.Value ?? new List<Message>());
            messages.OdataNextLink = nextPage?.OdataNextLink;
        }
        return messages?.Value ?? new List<Message>();
    }
}
