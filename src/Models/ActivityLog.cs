/*
 * One text entry in an activity's log, tied to a user; ActivityId and UserId are both required
 * non-nullable keys.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityLog : BaseModel, ITimezoneAware
    {
        public Guid ActivityId { get; set; }
        public Activity? Activity { get; set; }
        public string? Text { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
