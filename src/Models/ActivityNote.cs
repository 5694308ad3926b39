/*
 * A note on an activity tied to a user; Note has no initializer, so it stays null until assigned.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityNote : BaseModel, ITimezoneAware
    {
        public string Note { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public Guid ActivityId { get; set; }
        public Activity? Activity { get; set; }
    }
}
