/*
 * A named activity type owned by a user, with the activities that use this type.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ActivityType : BaseModel, ITimezoneAware
    {
        public string Name { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }

        public ICollection<Activity>? Activities { get; set; }
    }
}
