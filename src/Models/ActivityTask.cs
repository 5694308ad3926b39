/*
 * A named item with a checked flag that starts false; ActivityId is optional, so a task can exist
 * without an activity.
 */
using syreren.Utils.Helper.TimezoneHelpers;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class ActivityTask : BaseModel, ITimezoneAware
    {
        public string Name { get; set; }
        public bool IsChecked { get; set; } = false;
        public Guid? ActivityId { get; set; }
        public Activity? Activity { get; set; }

    }
}
