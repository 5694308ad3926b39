/*
 * Link row joining one activity to one team, holding both ids and their navigations besides its
 * own Id.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityTeam : BaseModel, ITimezoneAware
    {
        public Guid ActivityId { get; set; }
        public Activity? Activity { get; set; }
        public Guid TeamId { get; set; }
        public Team? Team { get; set; }
    }
}
