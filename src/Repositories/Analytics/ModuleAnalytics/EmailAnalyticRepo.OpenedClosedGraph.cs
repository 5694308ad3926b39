/*
 * Counts, across the caller's connected Outlook mailboxes, how many inbox conversations are tagged
 * opened or closed through a named extended property, over either the requested dates or a range
 * derived from the filter. It reads the caller's id and timezone from the token, resolves a parent
 * id, and selects the caller's personal mailboxes plus shared mailboxes owned by that parent. It
 * can also narrow the selection to one account. For each mailbox it queries Microsoft Graph,
 * follows paging links, groups messages by conversation and adds each conversation's tag to two
 * running totals. Any exception turns into a 500 response carrying the exception message.
 */
using System.Linq.Expressions;
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Models;
using syreren.Utils.Config;
using syreren.Utils.DataStrucUtils.CollectionsHelper.Tuples;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using MailKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using syreren.Responses.emails;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;

namespace syreren.Repositories.Analytics.ModuleAnalytics;

public partial class EmailAnalyticRepo : IEmailAnalyticRepo
{
    /// <summary>
    /// Get opened/ closed graph data
    /// </summary>
    /// <param name="dto"></param>
    /// <returns></returns>
    public async Task<ResponseType> GetOpenedClosedGraphDataAsync(CounterEmailAnalyticDto dto)
    {
        ResponseType response = new ResponseType();
        try
        {
            var timezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            // Extract parent id
            var extractParentId = new ExtractParentId(_dbContext);
            // The parent id is what shared mailboxes are matched against in the base query below,
            // so shared accounts follow the parent rather than the caller.
            var parentId = await extractParentId.GetParentIdAsync(authUserId);
            // Get minutes value
            var minutes = await _dbContext.UserSettings.FirstOrDefaultAsync(query => query.UserId == authUserId);
            // Get not responded hours value
            var notRespondedHours = minutes?.NotRespondedHours ?? 72;
            // Get current local time
            var currentLocalTime = _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, timezone);
            // Base query
            var emailQuery = _dbContext.Emails.Where(query =>
                query.EmailServiceProvider.ToLower() == "outlook" &&
                query.IsConnected == true &&
                query.AccessToken != "" &&
                ((query.AccessType == EmailAccessType.Personal && query.UserId == authUserId) ||
                 (query.AccessType == EmailAccessType.Shared && query.UserId == parentId)));
            // With account id
            if (dto.AccountId.HasValue)
            {
                // This only narrows the already permitted set, so an account id outside the
                // caller's personal or shared mailboxes leaves nothing and yields the 404 below.
                emailQuery = emailQuery.Where(query => query.Id == dto.AccountId);
            }

            // The database query runs here; everything after works on the materialised list.
            var emails = await emailQuery.ToListAsync();
            // Check if null
            if (emails.Count == 0)
            {
                // Reached when no connected Outlook mailbox with a non-empty token matches,
                // including when the account filter removed all of them.
                response.StatusCode = 404;
                response.Message = "No emails found on the server!";
            }
            else
            {
                // Get scope
                var scopes = new[] { "Mail.Read" };
                // Both counters live outside the mailbox loop, so the result is a total over every
                // selected mailbox, not per account.
                int opened = 0;
                int closed = 0;
                // Get time range
                var timeRange = GetTimeRange(dto.FilterBy, timezone);
                // Iterate
                foreach (var current in emails)
                {
                    var accessToken = current.AccessToken!;
                    // SimpleTokenCredential
                    var tokenCredential = new SimpleTokenCredential(accessToken!);
                    // Microsoft graph
                    var graphClient = GetGraphClient.Get(_configuration, accessToken);
                    // Explicit dates are used only when both StartDate and EndDate are set; if
                    // just one is given, both bounds come from GetTimeRange. The "o" format gives
                    // the ISO 8601 text the OData filter expects.
                    var start = dto.StartDate is not null && dto.EndDate is not null
                        ? new DateTimeOffset(dto.StartDate!.Value).ToString("o")
                        : new DateTimeOffset(timeRange.Item1).ToString("o");
                    var end = dto.StartDate is not null && dto.EndDate is not null
                        ? new DateTimeOffset(dto.EndDate!.Value).ToString("o")
                        : new DateTimeOffset(timeRange.Item2).ToString("o");
                    // Messages
                    var messages = await graphClient.Me.MailFolders["inbox"].Messages
                        .GetAsync(requestConfiguration =>
                        {
                            // Both bounds are inclusive, so a message received exactly at start or
                            // end is counted.
                            requestConfiguration.QueryParameters.Filter =
                                $"receivedDateTime ge {start} and receivedDateTime le {end}";
                            // The expand filter limits the returned extended properties to the
                            // single named property, which is what the counting below reads.
                            requestConfiguration.QueryParameters.Expand =
                                new[]
                                {
                                    "singleValueExtendedProperties($filter=id eq 'String {0cc3f229-a48b-4c7f-b5f9-75579741eba0} Name IsOpenedClosed')"
                                };
                            // The page size asks Graph for as many messages as it allows in one
                            // page; further pages are followed below.
                            requestConfiguration.QueryParameters.Top = 1000;
                        });
                    // Each following page is appended to the first page's list and its next link
                    // copied over, so the loop ends once a page reports no further link or comes
                    // back null.
                    while (messages?.OdataNextLink != null)
                    {
                        var nextPage = await graphClient.Me.MailFolders["inbox"].Messages
                            .WithUrl(messages.OdataNextLink).GetAsync();
                        messages.Value!.AddRange(nextPage?.Value ?? new List<Microsoft.Graph.Models.Message>());
                        messages.OdataNextLink = nextPage?.OdataNextLink;
                    }
                    // Group by conversation id
                    var groupedMessages = messages?.Value!.GroupBy(message => message.ConversationId)
                        .Select(thread => new ConversationThread<string, List<Microsoft.Graph.Models.Message>>(thread.Key,
                            thread.OrderBy(msg => msg.ReceivedDateTime).ToList()))
                        .ToList();
                    // Iterate
                    foreach (var conversationThread in groupedMessages!)
                    {
                        // Messages were ordered by received time, so this picks the earliest
                        // message in the conversation that carries the property.
                        var results = conversationThread.Messages.Where(query => query.SingleValueExtendedProperties != null)
                            .FirstOrDefault();
                        if (results == null)
                        {
                            // A conversation with no tagged message counts as opened; for example,
                            // three conversations with one tagged closed and two untagged give
                            // closed 1 and opened 2.
                            ++opened;
                        }
                        else if (results.SingleValueExtendedProperties != null)
                        {
                            // Adds the number of matching entries whose value is "opened"; a
                            // tagged conversation with any other value adds nothing here.
                            opened += results.SingleValueExtendedProperties!.Count(query =>
                                query.Id == "String {0cc3f229-a48b-4c7f-b5f9-75579741eba0} Name IsOpenedClosed" &&
                                query.Value == "opened");
                        }

                        // Untagged conversations were already counted as opened and have no closed
                        // value to add.
                        if (results?.SingleValueExtendedProperties == null) continue;
                        closed += results.SingleValueExtendedProperties.Count(query =>
                            query.Id == "String {0cc3f229-a48b-4c7f-b5f9-75579741eba0} Name IsOpenedClosed" &&
                            query.Value == "closed");
                    }
                }

                // Return
                response.StatusCode = 200;
                response.Message = "Closed opened graph data fetched successfully!";
                // Labels and counts are parallel arrays: index 0 is Closed and index 1 is Opened.
                response.Data = new EnhancedTuple<string[], int[]>(new[] { "Closed", "Opened" }, new[] { closed, opened });
            }
        }
        catch (Exception error)
        {
            response.StatusCode = 500;
            // A failure in any mailbox, including a Graph call, discards the counts gathered so
            // far.
            response.Message = error.Message;
        }

        return response;
    }
}
