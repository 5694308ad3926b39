/*
 * Loads every message of one Outlook conversation through Microsoft Graph for a stored email
 * account, marks each one read, and enriches it with the deal, organization and contact linked to
 * it in the local database. Control runs from an account check, to a Graph query filtered by
 * conversation id in ascending received order, to a per-message loop that patches, maps and looks
 * up database links. A second pass then copies those links into the attachment list. Failures come
 * back as status codes on the ResponseType rather than as thrown exceptions.
 */
using Azure.Core;
using syreren.DTO.Emails;
using syreren.Models;
using syreren.Responses.emails;
using syreren.Utils;
using syreren.Utils.Config;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Message = Microsoft.Graph.Models.Message;
namespace syreren.Services.Emails
{
    public partial class OutlookEmailService : IEmailService
    {
        public async Task<ResponseType> GetEmailThread(EmailAccessTokenDto getMessageDto)
        {
            var response = new ResponseType();
            try
            {
                // A non-200 result from the account check is returned to the caller with its
                // status code and message unchanged, so no Graph call is made.
                var checkEmailAccount = await CheckEmailAccount(getMessageDto.AccountId);
                if (checkEmailAccount.StatusCode != 200)
                {
                    response.StatusCode = checkEmailAccount.StatusCode;
                    response.Message = checkEmailAccount.Message;
                    return response;
                }
                // Data is read as dynamic and used two ways: it is passed to
                // SimpleTokenCredential, and it is cast to string for GetGraphClient.Get.
                dynamic emailAccount = checkEmailAccount.Data;
                var authHandler = new SimpleTokenCredential(emailAccount);
                var graphClientOptions = new string[] { "Mail.Read", "Mail.ReadWrite" };
                var graphClient = GetGraphClient.Get(_configuration, (string)emailAccount);
                var messages = await graphClient.Me.Messages
                     .GetAsync(requestConfiguration =>
                     {
                         // The DTO's emailId is used as the conversation id. Single quotes are
                         // doubled to escape them inside the OData string literal, so a'b becomes
                         // 'a''b'.
                         requestConfiguration.QueryParameters.Filter = $"conversationId eq '{getMessageDto.emailId?.Replace("'", "''")}'";
                         // Ascending order puts the earliest received message first, and that
                         // message supplies the thread subject at the end of the method.
                         requestConfiguration.QueryParameters.Orderby = new string[] { "receivedDateTime ASC" };
                         // Only these fields come back from Graph; any response property whose
                         // field is not listed here stays unset.
                         requestConfiguration.QueryParameters.Select = new string[] { "id", "isRead", "isDraft", "conversationId", "receivedDateTime", "bodyPreview", "importance", "subject", "createdDateTime", "hasAttachments", "from", "body", "toRecipients", "ccRecipients", "bccRecipients", "conversationIndex", "isReadReceiptRequested", "isDeliveryReceiptRequested" };
                     });

                // An empty result list means no messages matched the conversation id, which is
                // reported as 404.
                if (messages == null || messages.Value?.Count == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "Email not found with the provided id!";
                    return response;
                }
                var messageList = new List<MessageThreadViewResponse>();
                foreach (var message in messages.Value!)
                {
                    // Each message is marked read on the server before it is mapped. The IsRead
                    // value in the response still comes from the earlier query, so it shows the
                    // state before this patch.
                    await graphClient.Me.Messages[message.Id]
                    .PatchAsync(new Message
                    {
                        IsRead = true
                    });
                    var messageResponse = new MessageThreadViewResponse()
                    {
                        Id = message?.Id,
                        IsRead = message?.IsRead,
                        IsDraft = message?.IsDraft,
                        IsReadReceiptRequested = message?.IsReadReceiptRequested,
                        IsDeliveryReceiptRequested = message?.IsDeliveryReceiptRequested,
                        ReceivedDateTime = message?.ReceivedDateTime,
                        ConversationId = message?.ConversationId,
                        ConversationIndex = message?.ConversationIndex,
                        Importance = message?.Importance.ToString(),
                        BodyPreview = message?.BodyPreview,
                        CreatedDateTime = message?.CreatedDateTime,
                        Subject = message?.Subject,
                        BodyContent = message?.Body?.Content,
                        HasAttachments = message?.HasAttachments,
                        Attachments = message?.Attachments,
                        From = message?.From?.EmailAddress,
                        ToRecipients = message?.ToRecipients,
                        CcRecipients = message?.CcRecipients,
                        BccRecipients = message?.BccRecipients
                    };
                    var emailId = messageResponse.Id;
                    // Each lookup matches on both the Graph message id and the account id, so the
                    // same message id under another account is never matched. The query requires a
                    // non-null Deal and eager-loads its Board, which supplies PipelineId below.
                    // When several rows match, FirstOrDefaultAsync takes one.
                    var emailDeal = await _context.EmailMessages
                    .Where(em => em.MessageId == emailId)
                    .Where(em => em.EmailId == getMessageDto.AccountId)
                    .Where(em => em.Deal != null)
                    .Include(query => query.Deal)
                    .ThenInclude(query => query!.Board!)
                    .FirstOrDefaultAsync();
                    // This is the same match as the deal lookup, but it requires a linked
                    // Organization and loads that organization's Contacts.
                    var organization = await _context.EmailMessages
                    .Where(em => em.MessageId == emailId)
                    .Where(em => em.EmailId == getMessageDto.AccountId)
                    .Where(em => em.Organization != null)
                    .Include(query => query.Organization)
                    .ThenInclude(o => o!.Contacts)
                    .FirstOrDefaultAsync();
                    // This is the same match again, but it requires a linked Contact and loads the
                    // contact's Organization.
                    var contact = await _context.EmailMessages
                    .Where(em => em.MessageId == emailId)
                    .Where(em => em.EmailId == getMessageDto.AccountId)
                    .Where(em => em.Contact != null)
                    .Include(query => query.Contact)
                    .ThenInclude(c => c!.Organization)
                    .FirstOrDefaultAsync();

                    // Each link is set only when its lookup found a row, so a message can carry
                    // any mix of deal, organization and contact, or none of them.
                    if (emailDeal != null)
                    {
                        messageResponse.Deal = (emailDeal != null) ? new MessageDeal
                        {
                            Id = emailDeal.DealId,
                            Name = emailDeal.Deal!.Name,
                            PipelineId = emailDeal.Deal!.Board!.PipelineId,
                        } : null;
                    }

                    if (organization != null)
                    {
                        messageResponse.Organization = (organization != null) ? new MessageOrganization
                        {
                            Id = organization.OrganizationId,
                            Name = organization.Organization!.Name,
                            Email = organization.Organization.Email,
                            PhoneNo = organization.Organization.PhoneNumber,
                            Contact = organization.Organization.Contacts,
                        } : null;
                    }

                    if (contact != null)
                    {
                        messageResponse.Contact = (contact != null) ? new MessageContact
                        {
                            Id = contact.ContactId,
                            Name = contact.Contact!.FirstName,
                            Email = contact.Contact.Email,
                            PhoneNo = contact.Contact.Phone,
                            Organization = contact.Contact.Organization
                        } : null;
                    }
                    messageList.Add(messageResponse);
                }
                // This second pass turns database links into extra attachment entries, told apart
                // by ContentType. For example, a message linked to a deal and a contact gets two
                // entries added after its existing attachments.
                foreach (var message in messageList)
                {
                    if (message.Deal != null || message.Organization != null || message.Contact != null)
                    {
                        // HasAttachments is forced true whenever any link exists, even if Graph
                        // reported the message as having no attachments.
                        message.HasAttachments = true;
                        // The attachment list is created only if it is null, so existing
                        // attachment entries are kept and the new ones are appended.
                        message.Attachments ??= new();

                        if (message.Deal != null)
                        {
                            // For the deal entry, the pipeline id is carried in OdataType as a
                            // string.
                            message.Attachments.Add(new()
                            {
                                ContentType = "Deal",
                                Id = message.Deal.Id.ToString(),
                                Name = message.Deal.Name,
                                OdataType = message.Deal.PipelineId.ToString()
                            });
                        }

                        if (message.Organization != null)
                        {
                            message.Attachments.Add(new()
                            {
                                ContentType = "Organization",
                                Id = message.Organization.Id.ToString(),
                                Name = message.Organization.Name,
                            });
                        }

                        if (message.Contact != null)
                        {
                            message.Attachments.Add(new()
                            {
                                ContentType = "Contact",
                                Id = message.Contact.Id.ToString(),
                                Name = message.Contact.Name,
                            });
                        }
                    }
                }

                // The data is an anonymous object holding the thread subject, taken from the
                // earliest message, and the full mapped list in received order.
                response.StatusCode = 200;
                response.Message = "Email threads fetched successfully!";
                response.Data = new
                {
                    Subject = messageList?.FirstOrDefault()?.Subject,
                    Mail = messageList
                };
                return response;
            }
            catch (Exception ex)
            {
                // Any Graph, database or mapping exception ends here as a 500, with the
                // exception's message passed through.
                response.StatusCode = 500;
                response.Message = ex.Message;
                return response;
            }
        }
    }

}
