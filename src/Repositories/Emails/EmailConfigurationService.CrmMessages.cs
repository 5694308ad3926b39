/*
 * Collects the email messages stored against a deal, organization or contact and turns each one
 * into a list item, using the provider to fetch its current content. Stored rows are read along
 * with their email account. For Outlook accounts, each message is fetched with the account's
 * access token, and then its conversation is fetched, so the replies can be attached beneath the
 * message. GetOutlookMessage and GetOutlookMessageThreads are read through dynamic, so their
 * StatusCode and Data members are resolved only at run time. Every outcome comes back as a
 * ResponseType with status 200, 404 or 500.
 */
using syreren.Models;
using syreren.Responses.emails;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;


namespace syreren.Repositories.Emails
{
    public partial class EmailConfigurationService : IEmailConfigurationService
    {
        /* Get all email messages for a deal/contact/organization */
        public async Task<ResponseType> GetCrmMessages(string type, Guid id)
        {
            ResponseType response = new();
            try
            {
                List<EmailMessage> messages = new();
                // The type is compared case-sensitively, and any value other than these three
                // leaves the list empty, which returns 404.
                if (type == "deal")
                {
                    // Include loads the linked account, because its provider, token and address
                    // are read below, and AsNoTracking keeps these rows read-only.
                    messages = await _context.EmailMessages.AsNoTracking().Include(query => query.Email).Where(query => query.DealId == id).ToListAsync();
                }
                else if (type == "organization")
                {
                    messages = await _context.EmailMessages.AsNoTracking().Include(query => query.Email).Where(query => query.OrganizationId == id).ToListAsync();
                }
                else if (type == "contact")
                {
                    messages = await _context.EmailMessages.AsNoTracking().Include(query => query.Email).Where(query => query.ContactId == id).ToListAsync();
                }
                // Only having no stored rows gives 404, so rows whose fetches all fail still
                // return 200 with an empty list.
                if (messages.Count == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "No such deal messages found!";
                    return response;
                }
                List<CrmMessageListResponse> results = new();
                foreach (EmailMessage message in messages)
                {
                    CrmMessageListResponse res = new();
                    // ToLower lets "Outlook" or "OUTLOOK" match, and a null provider throws here,
                    // which the catch turns into a 500.
                    if (message.Email.EmailServiceProvider.ToLower() == "outlook")
                    {
                        dynamic thread = await GetOutlookMessage(message.Email.AccessToken, message.MessageId);
                        string userEmail = message.Email.UserEmail;
                        // A message whose fetch does not return 200 is left out of the results
                        // entirely, without any error.
                        if (thread.StatusCode == 200)
                        {
                            dynamic outlookMessage = thread.Data;
                            var conversationId = outlookMessage.ConversationId;
                            // The conversation is looked up by the fetched message's
                            // ConversationId, and its status is checked only further down, where
                            // its replies are added.
                            dynamic threadRes = await GetOutlookMessageThreads(message.Email.AccessToken, conversationId);
                            res.Id = outlookMessage.Id;
                            res.To = outlookMessage.To;
                            res.From = outlookMessage.From;
                            res.FromEmailAddress = outlookMessage.FromEmailAddress;
                            res.Subject = outlookMessage.Subject;
                            res.ReceivedDate = outlookMessage.ReceivedDate;
                            // The account id comes from the stored row, not from the provider, so
                            // replies also carry it.
                            res.EmailAccountId = message.EmailId;
                            res.EmailProvider = message.Email.EmailServiceProvider;
                            res.IsDraft = outlookMessage.IsDraft;
                            res.BodyContent = outlookMessage.BodyContent;
                            res.HasAttachment = outlookMessage.HasAttachment;
                            res.BodyPreview = outlookMessage.BodyPreview;
                            // True when the sender differs from the account's own address,
                            // compared exactly, so a difference in letter case gives true.
                            res.IsIncoming = userEmail != outlookMessage.FromEmailAddress;
                            res.MyEmail = message.Email.UserEmail;
                            // Messages threads
                            if (threadRes.StatusCode == 200)
                            {
                                // A missing member on a dynamic item throws at run time, which
                                // also ends in a 500.
                                foreach (var item in threadRes.Data)
                                {
                                    CrmMessageListResponse reply = new();
                                    reply.Id = item.Id;
                                    reply.To = item.To;
                                    reply.From = item.From;
                                    reply.FromEmailAddress = item.FromEmailAddress;
                                    reply.Subject = item.Subject;
                                    reply.ReceivedDate = item.ReceivedDate;
                                    reply.BodyContent = item.BodyContent;
                                    reply.BodyPreview = item.BodyPreview;
                                    reply.EmailAccountId = message.EmailId;
                                    reply.EmailProvider = message.Email.EmailServiceProvider;
                                    reply.IsDraft = item.IsDraft;
                                    reply.HasAttachment = item.HasAttachment;
                                    reply.IsIncoming = userEmail != item.FromEmailAddress;
                                    // Inserting at index 0 reverses the fetched order, so replies
                                    // fetched as A, B, C are stored as C, B, A.
                                    res.Threads.Insert(0, reply);
                                }
                            }
                            results.Add(res);
                        }
                    }
                    else if (message.Email.EmailServiceProvider.ToLower() == "gmail")
                    {
                    }
                }
                response.StatusCode = 200;
                response.Message = "Messages fetched successfully!";
                response.Data = results;
            }
            catch (Exception err)
            {
                // Results already built are dropped, because Data is only set after the loop
                // completes.
                response.StatusCode = 500;
                response.Message = err.Message;
            }
            return response;
        }
    }
}
