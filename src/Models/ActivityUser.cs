/*
 * Link row joining one activity to one user, so an activity can have several users.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityUser : BaseModel, ITimezoneAware
    {
        public Guid ActivityId { get; set; }
        public Activity? Activity { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
