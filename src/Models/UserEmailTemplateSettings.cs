/*
 * Per-user row for one email template with an optional Index; the template reference is the
 * property NoteTemplate.
 */
namespace syreren.Models
{
    public class UserEmailTemplateSettings : BaseModel
    {
        public Guid UserId { get; set; } 
        public Guid EmailTemplateId { get; set; } 
        public int? Index { get; set; }

        public User User { get; set; }
        public EmailTemplate NoteTemplate { get; set; }
    }
}
