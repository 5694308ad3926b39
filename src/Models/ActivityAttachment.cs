/*
 * Holds an attachment string and its description for one activity and one user; both ids are
 * non-nullable, so each row needs both links.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityAttachment : BaseModel, ITimezoneAware
    {
        public string? Attachment { get; set; }
        public string? Description { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public Guid ActivityId { get; set; }
        public Activity? Activity { get; set; }
    }
}
