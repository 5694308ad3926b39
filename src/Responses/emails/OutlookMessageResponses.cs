using Microsoft.Graph.Models;

namespace syreren.Responses.emails
{
    public class ExtendedProperties
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class ListMessageResponse
    {
        public string Id { get; set; }
        public List<Recipient> BccRecipients { get; set; }
        public List<Recipient> CcRecipients { get; set; }
        public List<Recipient> ToRecipients { get; set; }
        public List<ExtendedProperties> SingleValueExtendedProperties { get; set; }
        public EmailAddress? From { get; set; }
        public ItemBody? Body { get; set; }
        public string Importance { get; set; }
        public string Subject { get; set; }
        public string BodyPreview { get; set; }
        public string ConversationId { get; set; }
        public bool? IsDraft { get; set; }
        public bool? IsDeliveryReceiptRequested { get; set; }
        public bool? IsRead { get; set; }
        public bool? IsReadReceiptRequested { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public DateTimeOffset? ReceivedDateTime { get; set; }
        public bool? HasAttachments { get; set; }
        public bool IsFlag { get; set; }
        public List<ListMessageResponse> Threads { get; set; }
    }

    public class MessageDeal
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public Guid PipelineId { get; set; }
    }

    public class MessageOrganization
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string? Email { get; set; }
        public string? PhoneNo { get; set; }
        public ICollection<syreren.Models.Contact>? Contact { get; set; }
    }

    public class MessageContact
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
        public string? Email { get; set; }
        public string? PhoneNo { get; set; }
        public syreren.Models.Organization? Organization { get; set; }
    }

    public class MessageThreadViewResponse
    {
        public string? Id { get; set; }
        public bool? IsRead { get; set; }
        public bool? IsDraft { get; set; }
        public bool? IsReadReceiptRequested { get; set; }
        public bool? IsDeliveryReceiptRequested { get; set; }
        public DateTimeOffset? ReceivedDateTime { get; set; }
        public string? ConversationId { get; set; }
        public byte[]? ConversationIndex { get; set; }
        public string? Importance { get; set; }
        public string? BodyPreview { get; set; }
        public DateTimeOffset? CreatedDateTime { get; set; }
        public string? Subject { get; set; }
        public string? BodyContent { get; set; }
        public bool? HasAttachments { get; set; }
        public List<Microsoft.Graph.Models.Attachment>? Attachments { get; set; }
        public EmailAddress? From { get; set; }
        public List<Recipient>? ToRecipients { get; set; }
        public List<Recipient>? CcRecipients { get; set; }
        public List<Recipient>? BccRecipients { get; set; }
        public MessageDeal? Deal { get; set; }
        public MessageOrganization? Organization { get; set; }
        public MessageContact? Contact { get; set; }
    }

    public class CrmMessageListResponse
    {
        public string? Id { get; set; }
        public IEnumerable<string?>? To { get; set; }
        public string? From { get; set; }
        public string? FromEmailAddress { get; set; }
        public string? Subject { get; set; }
        public DateTimeOffset? ReceivedDate { get; set; }
        public string? BodyPreview { get; set; }
        public string? ConversationId { get; set; }
        public bool? HasAttachment { get; set; }
        public bool? IsDraft { get; set; }
        public string? BodyContent { get; set; }
        public Guid? EmailAccountId { get; set; }
        public string? EmailProvider { get; set; }
        public bool IsIncoming { get; set; }
        public string? MyEmail { get; set; }
        public List<CrmMessageListResponse> Threads { get; set; } = new();
    }
}
