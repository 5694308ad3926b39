/*
 * Searches one mail folder of a checked account through the Graph REST endpoint and returns at
 * most one message per conversation. CheckEmailAccount validates the account, and its Data is sent
 * as the bearer token. The query combines an optional $search with an $expand of selected extended
 * properties and a $top. The JSON reply is mapped into ListMessageResponse items, keeping the
 * first message met for each conversationId.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using syreren.DTO.Emails;
using syreren.Responses;
using syreren.Responses.emails;
using Microsoft.Graph;
using ResponseType = syreren.Utils.ResponseTypes.ResponseType;
using syreren.Utils.Config;
using Azure.Core;
using syreren.Utils;
using System.Net.Http;
using Newtonsoft.Json;
using Microsoft.Graph.Models;
using System.Linq;


namespace syreren.Services.Emails;

public partial class OutlookEmailService : IEmailService
{

    /// <summary>
    /// Result codes are the account check's own code on failure, 404 when nothing usable comes
    /// back, 200 with an items list, or 500 for exceptions reaching the outer catch.
    /// </summary>
    public async Task<ResponseType> ListSearchMessagesAsync(SearchListMessageDto dto)
    {
        ResponseType response = new ResponseType();
        try
        {
            dynamic result = await CheckEmailAccount(dto.AccountId);
            // Any non-200 result from the account check is passed back unchanged, together with
            // its message.
            if (result.StatusCode != 200)
            {
                response.StatusCode = result.StatusCode;
                response.Message = result.Message;
                return response;
            }

            // Data is used below as the bearer token string in the Authorization header.
            var app = result.Data;

            var scopes = new[] { "Mail.Read" };

            var tokenCredential = new SimpleTokenCredential(app);
            var graphClient = Utils.Helper.GetGraphClient.Get(_configuration, app);

            // The base URL ends in /me/, so the relative folder path resolves under the signed-in
            // user's mailbox.
            var client = new Pathoschild.Http.Client.FluentClient($"{_configuration["AzureAd:GRAPH_BASE_URL"]}/me/");
            client.BaseClient.DefaultRequestHeaders.Add("Authorization", $"Bearer {app}");

            var searchKey = dto.SearchQuery;
            var queryParams = "";

            if (!string.IsNullOrEmpty(searchKey))
            {
                // One key is matched against sender, subject and body, joined by OR. For key
                // "acme" the text "from:acme OR subject:acme OR body:acme" is percent-encoded and
                // then wrapped in literal double quotes.
                string escaped = Uri.EscapeDataString($"from:{searchKey} OR subject:{searchKey} OR body:{searchKey}");
                queryParams = $"?$search=\"{escaped}\"";
            }


            // With no search key the string starts "?$expand=", otherwise "&$expand=". The expand
            // returns the listed single-value extended properties with each message, and $top asks
            // for up to 10000 items in one request.
            queryParams += (string.IsNullOrEmpty(queryParams) ? "?" : "&") + "$expand=singleValueExtendedProperties($filter=id eq 'String {24982ed4-9f0f-473d-8ee3-c046c78b6e64} Name IsBlocked' or id eq 'String {91802161-ffd5-447b-ac53-d9cc95be9de3} Name IsPinned' or id eq 'String {df18bdfc-c65f-4996-8038-3e641aa8b695} Name isFlagged' or id eq 'String {05b6e2a9-f000-48d9-bed9-9792093ac8b5} Name IsReported' or id eq 'String {0cc3f229-a48b-4c7f-b5f9-75579741eba0} Name IsOpenedClosed' or id eq 'SystemTime 0x3FEF')&$top=10000";

            List<ListMessageResponse> syncedMessages = new List<ListMessageResponse>();
            // Records the conversation ids already emitted, so later messages from the same
            // conversation are dropped.
            var seenConversationIds = new HashSet<string>();

            IEnumerable<object> messages = null;
            // Failures here are only written to the console. messages stays null, so the method
            // answers 404 rather than 500.
            try
            {
                string getResponse = await client.GetAsync($"mailFolders/{dto.FolderId}/messages{queryParams}").AsString();
                var content = getResponse;
                dynamic json = JsonConvert.DeserializeObject(content);
                // A reply with no value array yields null here.
                messages = json?.value as IEnumerable<object>;
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine($"HTTP error while calling Graph API: {ex.Message}");
            }
            catch (JsonException ex)
            {
                Console.WriteLine($"JSON parsing error: {ex.Message}");
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unexpected error: {ex.Message}");
            }

            if (messages == null || !messages.Any())
            {
                response.StatusCode = 404;
                response.Message = "No message found!";
                return response;
            }
            else
            {
                foreach (dynamic msg in messages)
                {
                    var conversationId = msg["conversationId"]?.ToString();
                    // Messages without a conversationId are skipped. For ids A, B, A, two entries
                    // are kept, the first A and then B, in response order.
                    if (conversationId != null
                    && !(seenConversationIds.Contains(conversationId)))
                    {
                        seenConversationIds.Add(conversationId);
                        // Missing recipient or extended-property arrays become empty lists. From
                        // and Body stay null when absent, IsFlag is always false here, and Threads
                        // is always empty.
                        ListMessageResponse syncedMessage = new ListMessageResponse()
                        {
                            Id = (string)msg["id"],
                            BccRecipients = msg["bccRecipients"] != null ? msg["bccRecipients"].ToObject<List<Recipient>>() : new List<Recipient>(),
                            CcRecipients = msg["ccRecipients"] != null ? msg["ccRecipients"].ToObject<List<Recipient>>() : new List<Recipient>(),
                            ToRecipients = msg["toRecipients"] != null ? msg["toRecipients"].ToObject<List<Recipient>>() : new List<Recipient>(),
                            SingleValueExtendedProperties = msg["singleValueExtendedProperties"] != null ? msg["singleValueExtendedProperties"].ToObject<List<ExtendedProperties>>() : new List<ExtendedProperties>(),
                            From = msg["from"]?["emailAddress"]?.ToObject<EmailAddress>(),
                            Body = msg["body"]?.ToObject<ItemBody>(),
                            Importance = (string)msg["importance"],
                            Subject = (string)msg["subject"],
                            BodyPreview = (string)msg["bodyPreview"],
                            ConversationId = (string)msg["conversationId"],
                            IsDraft = (bool?)msg["isDraft"],
                            IsDeliveryReceiptRequested = (bool?)msg["isDeliveryReceiptRequested"],
                            IsRead = (bool?)msg["isRead"],
                            IsReadReceiptRequested = (bool?)msg["isReadReceiptRequested"],
                            CreatedDateTime = (DateTimeOffset?)msg["createdDateTime"],
                            ReceivedDateTime = (DateTimeOffset?)msg["receivedDateTime"],
                            HasAttachments = (bool?)msg["hasAttachments"],
                            IsFlag = false,
                            Threads = new List<ListMessageResponse>()
                        };
                        syncedMessages.Add(syncedMessage);
                    }
                }

                response.StatusCode = 200;
                response.Message = "Emails fetched successfully!";
                // The anonymous wrapper serializes as { items: [...] }.
                response.Data = new { items = syncedMessages };

                return response;
            }
        }
        catch (Exception ex)
        {
            // Exceptions from the account check or from mapping a message end up here as a 500
            // carrying the exception text.
            response.StatusCode = 500;
            response.Message = ex.Message;
            return response;
        }
    }

}
