/*
 * Gathers email interaction statistics for each connected Outlook mailbox the caller may see,
 * using Microsoft Graph with each mailbox's stored access token. For every mailbox it picks a date
 * window, reads inbox messages across all pages plus the sent-items count, and counts inbox
 * conversations. It also takes opened and closed counts from GetOpenedClosedGraphDataAsync and
 * works out an average gap between the owner's messages and the next reply. The five mailboxes
 * with the most total email are returned in a ResponseType, and any exception becomes a 500
 * carrying its message.
 */
using System.Linq.Expressions;
using Azure.Core;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Responses.emails;
using syreren.Utils.Config;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public partial class EmailAnalyticRepo:IEmailAnalyticRepo
    {
        public async Task<ResponseType> GetEmailInteractionsAsync(EmailAnalyticDto dto)
{
    var response = new ResponseType();
    try
    {
        var timezoneId = _jwtToken.ExtractTimezone();
        var authUserId = _jwtToken.ExtractUserId();
        var parentIdService = new ExtractParentId(_dbContext);
        // The parent id matches Shared mailboxes in the query below, so a caller with no parent
        // sees only Personal ones.
        var parentId = await parentIdService.GetParentIdAsync(authUserId);

        // A Personal mailbox is owned by the caller, and a Shared one by the caller's parent
        // account. Only connected Outlook mailboxes with a non-empty token are
        // taken.
        var data = await _dbContext.Emails
            .Where(query =>
                (query.EmailServiceProvider.ToLower() == "outlook" && query.IsConnected == true && query.AccessToken != "") &&
                ((query.AccessType == EmailAccessType.Personal && query.UserId == authUserId) ||
                 (query.AccessType == EmailAccessType.Shared && query.UserId == parentId)))
            .ToListAsync();

        // With no matching mailbox, no Graph call is made and a 404 is returned.
        if (data.Count == 0)
        {
            response.StatusCode = 404;
            response.Message = "No emails found on the server!";
            return response;
        }

        string[] scopes = { "Mail.Read" };
        // The FilterBy range is computed once, in the caller's timezone, and reused for every
        // mailbox that lacks explicit dates.
        var tokenRange = GetTimeRange(dto.FilterBy, timezoneId);

        var resp = new List<EmailInteractionResponse>();

        foreach (var query in data)
        {
            string startDateTime;
            string endDateTime;

            // Explicit dates are used only when both are given; otherwise the FilterBy range
            // applies to every mailbox.
            if (dto.StartDate != null && dto.EndDate != null)
            {
                // The "o" format gives ISO 8601 timestamps with offset, which the Graph filter
                // strings below take as they are.
                startDateTime = new DateTimeOffset((DateTime)dto.StartDate).ToString("o");
                endDateTime = new DateTimeOffset((DateTime)dto.EndDate).ToString("o");
            }
            else
            {
                startDateTime = new DateTimeOffset(tokenRange.Item1).ToString("o");
                endDateTime = new DateTimeOffset(tokenRange.Item2).ToString("o");
            }

            // Authenticate the user
            var credential = new SimpleTokenCredential(query.AccessToken);
            // Every Graph call that follows acts as this mailbox's user, so user.Mail below is
            // this mailbox's own address.
            var graphClient = GetGraphClient.Get(_configuration, query.AccessToken);

            // Get user details
            var user = await graphClient.Me.GetAsync();

            var email = new EmailInteractionResponse
            {
                EmailAddress = query.UserEmail,
                Id = query.Id
            };

            // Get emails from both Inbox and SentItems
            var inboxMessages = await graphClient.Me.MailFolders["inbox"].Messages
                .GetAsync(requestConfig =>
                {
                    requestConfig.QueryParameters.Filter =
                        $"receivedDateTime ge {startDateTime} and receivedDateTime le {endDateTime}";
                    requestConfig.QueryParameters.Select = ["from", "toRecipients", "id", "conversationId"];
                    requestConfig.QueryParameters.Top = 1000;
                });
            // Each next page is appended to the first page's Value until a page has no next link,
            // so the grouping below sees every inbox message in the window.
            while (inboxMessages?.OdataNextLink != null)
            {
                var nextPage = await graphClient.Me.MailFolders["inbox"].Messages
                    .WithUrl(inboxMessages.OdataNextLink).GetAsync();
                inboxMessages.Value!.AddRange(nextPage?.Value ?? new List<Microsoft.Graph.Models.Message>());
                inboxMessages.OdataNextLink = nextPage?.OdataNextLink;
            }

            // Sent items are read as a single page with Count enabled, because only OdataCount,
            // the server-side total, is used from this result.
            var sentMessages = await graphClient.Me.MailFolders["sentItems"].Messages
                .GetAsync(requestConfig =>
                {
                    requestConfig.QueryParameters.Filter =
                        $"receivedDateTime ge {startDateTime} and receivedDateTime le {endDateTime}";
                    requestConfig.QueryParameters.Select = ["from", "toRecipients", "id", "conversationId"];
                    requestConfig.QueryParameters.Top = 1000;
                    requestConfig.QueryParameters.Count = true;
                });

            // Messages are grouped by ConversationId, so the received count is threads, not
            // messages: five inbox messages in two conversations give ReceivedEmailCount "2".
            var inboxThreads = inboxMessages?.Value?.GroupBy(message => message.ConversationId)
                .Select(thread => new Tuple<string, List<Microsoft.Graph.Models.Message>>(thread.Key,
                    thread.OrderBy(msg => msg.ReceivedDateTime).ToList()))
                .ToList();

            // This falls back to "0" only when the whole sent response is null.
            email.SentEmailCount = sentMessages?.OdataCount.ToString() ?? "0";
            email.ReceivedEmailCount = inboxThreads.Count.ToString();
            // The total is built by parsing the two strings back, so 3 sent and 2 threads give
            // "5".
            email.TotalEmailCount = (int.Parse(email.SentEmailCount) + int.Parse(email.ReceivedEmailCount)).ToString();

            var counterDto = new CounterEmailAnalyticDto
            {
                AccountId = query.Id,
                EndDate = dto.EndDate,
                FilterBy = dto.FilterBy,
                StartDate = dto.StartDate,
            };

            // Result waits synchronously for the opened/closed data of this mailbox with the same
            // filter and dates; series[0] becomes closed and series[1] open.
            var metrics = GetOpenedClosedGraphDataAsync(counterDto);
            dynamic openedClosed = metrics?.Result?.Data;

            if (openedClosed is null || openedClosed.series is null)
            {
                email.ClosedEmailCount = "0";
                email.OpenEmailCount = "0";
            }
            else
            {
                email.ClosedEmailCount = ((int)openedClosed.series[0]).ToString();
                email.OpenEmailCount = ((int)openedClosed.series[1]).ToString();
            }

            // Calculate average response time
            var responseTimes = TimeSpan.Zero;
            var responseCount = 0;

            // Every inbox thread costs one more Graph query, which reads the conversation from all
            // folders within the window in ascending received order.
            foreach (var group in inboxThreads)
            {
                DateTime? originalMessageTime = null;
                var allMessages = await graphClient.Me.Messages
                    .GetAsync(config =>
                    {
                        config.QueryParameters.Filter =
                            $"conversationId eq '{group.Item1}' and receivedDateTime ge {startDateTime} and receivedDateTime le {endDateTime}";
                        config.QueryParameters.Select = ["from", "id", "createdDateTime", "receivedDateTime", "isDraft"];
                        config.QueryParameters.Orderby = ["receivedDateTime asc"];
                    });

                var messages = allMessages?.Value;

                // A message from the owner sets the start time; the next message from someone else
                // adds the gap and clears it. Owner sends at 09:00 and a reply arrives at 11:30,
                // adding 2h30m. Several owner messages in a row keep only the latest.
                foreach (var msg in messages)
                {
                    if (msg.From.EmailAddress.Address == user.Mail)
                    {
                        originalMessageTime = msg.CreatedDateTime.Value.DateTime;
                    }
                    else if (originalMessageTime.HasValue)
                    {
                        var responseTime = msg.ReceivedDateTime.Value.DateTime - originalMessageTime.Value;
                        responseTimes += responseTime;
                        responseCount++;
                        originalMessageTime = null; // reset for next thread cycle
                    }
                }

            }

            var averageResponseTime = TimeSpan.Zero;
            if (responseCount > 0)
            {
                // The average divides whole ticks, so gaps of 2h and 3h give 2h30m.
                averageResponseTime = TimeSpan.FromTicks(responseTimes.Ticks / responseCount);
            }

            // Hours count on past 24, so an average of 26 hours prints as 26:00:00.
            email.EmailResponseTime = $"{(int)averageResponseTime.TotalHours:00}:{averageResponseTime:mm\\:ss}";

            // Mailboxes are collected in full before ranking, so one that fails partway stops the
            // whole request.
            resp.Add(email);
        }

        response.StatusCode = 200;
        response.Message = "Message details fetched successfully!";
        // Totals that fail to parse rank as 0, and at most five mailboxes are returned.
        response.Data = resp
            .OrderByDescending(x => int.TryParse(x.TotalEmailCount, out var count) ? count : 0)
            .Take(5)
            .ToList();

        return response;
    }
    catch (Exception ex)
    {
        // An error in any mailbox discards the results already gathered for the others.
        response.StatusCode = 500;
        response.Message = ex.Message;
        return response;
    }
}

    }
}
