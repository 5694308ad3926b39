using System.Dynamic;
using syreren.Configurations;
using syreren.Responses.emails;
using syreren.Utils.Helper;

namespace syreren.Repositories.Emails;

public partial class EmailConfigurationService : IEmailConfigurationService
{
    private readonly DatabaseContext _context;
    private readonly IConfiguration _configuration;

    public EmailConfigurationService(DatabaseContext context, IConfiguration configuration)
    {
        _context = context;
        _configuration = configuration;
    }

    /// <summary>
    /// One Outlook message by id, as the message list shows it; like the thread call, a failure
    /// comes back as 500 with the exception text.
    /// </summary>
    private async Task<ExpandoObject> GetOutlookMessage(string accessToken, string? messageId)
    {
        dynamic response = new ExpandoObject();
        try
        {
            var message = await GetGraphClient.Get(_configuration, accessToken).Me.Messages[messageId].GetAsync();
            response.Message = "Message details fetched successfully!";
            response.StatusCode = 200;
            response.Data = new CrmMessageListResponse
            {
                Id = message?.Id,
                To = message?.ToRecipients?.Select(query => query?.EmailAddress?.Address),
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
        }
        catch (Exception e)
        {
            response.StatusCode = 500;
            response.Message = e.Message;
        }
        return response;
    }
}
