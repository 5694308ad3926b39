using syreren.Utils.Enums;
using syreren.Utils.Helper.TimezoneHelpers;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    /// <summary>
    /// Per-user activity status with a display color.
    /// </summary>
    public class ActivityStatus : BaseModel, ITimezoneAware
    {
        public string Name { get; set; }
        public string Color { get; set; }
        /// <summary>
        /// StatusType is stored as varchar(100), so renaming an enum member changes what matches
        /// stored rows.
        /// </summary>
        [Column(TypeName = "varchar(100)")]
        public ActivityStatusType StatusType { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public ICollection<Activity>? Activities { get; set; }

    }
}
