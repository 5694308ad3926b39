/*
 * Reads the messages of one Outlook conversation for the signed-in user through Microsoft Graph
 * and returns them as a dynamic result. A Graph client built from the access token lists the
 * user's messages, filtered to the conversation id and limited to selected fields, and each
 * message is mapped to a CrmMessageListResponse. Callers read Message, StatusCode and Data from
 * the returned ExpandoObject; Data is set only on success.
 */
using System.Dynamic;
using Azure.Core;
using syreren.Responses.emails;
using syreren.Utils;
using syreren.Utils.Config;
using syreren.Utils.ResponseTypes;
using Google.Api.Gax;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Graph.Drives.Item.Items.Item.Workbook.Worksheets.Item.Names.Item;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;
using MimeKit;

namespace syreren.Repositories.Emails;

public partial class EmailConfigurationService : IEmailConfigurationService
{

    private async Task<ExpandoObject> GetOutlookMessageThreads(string accessToken, string conversationId)
    {

        dynamic response = new ExpandoObject();
        try
        {
            var scopes = new[] { "Mail.Read" };
            var credential = new SimpleTokenCredential(accessToken);

            var graphClient = Utils.Helper.GetGraphClient.Get(_configuration, accessToken);

            MessageCollectionResponse messages = await graphClient.Me.Messages.GetAsync(requestConfiguration =>
            {
                // Single quotes are doubled because OData string literals escape them that way, so
                // an id like a'b becomes the filter conversationId eq 'a''b'.
                requestConfiguration.QueryParameters.Filter = $"conversationId eq '{conversationId?.Replace("'", "''")}'";

                // Include only the required properties
                requestConfiguration.QueryParameters.Select = new[]
                {
                    "id", "subject", "from", "toRecipients",
                    "receivedDateTime", "isDraft", "bodyPreview", "body", "hasAttachments"
                };
            });

            List<CrmMessageListResponse> data = new List<CrmMessageListResponse>();
            foreach (Message message in messages.Value)
            {
                // Null-conditional access keeps a message with no sender, body or recipients from
                // throwing, and the missing values stay null.
                CrmMessageListResponse msg = new CrmMessageListResponse
                {
                    Id = message.Id,
                    To = message.ToRecipients?.Select(query => query?.EmailAddress?.Address),
                    From = message?.From?.EmailAddress?.Name,
                    FromEmailAddress = message?.From?.EmailAddress?.Address,
                    Subject = message?.Subject,
                    ReceivedDate = message?.ReceivedDateTime,
                    BodyPreview = message?.BodyPreview,
                    ConversationId = message?.ConversationId,
                    HasAttachment = message?.HasAttachments,
                    IsDraft = message?.IsDraft,
                    BodyContent = message?.Body?.Content,
                };
                data.Add(msg);
            }


            response.Message = "Message thread details fetched successfully!";
            response.StatusCode = 200;
            response.Data = data;
            return response;
        }
        catch (Exception e)
        {
            // Any failure, including a Graph request error, is reported as status 500 with the
            // exception text and no Data.
            response.StatusCode = 500;
            response.Message = e.Message;
            return response;
        }
    }
}
