/*
 * One text entry in a deal's log, tied to a user.
 */
using syreren.Utils.Helper.TimezoneHelpers;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class DealLog : BaseModel, ITimezoneAware
    {
        public Guid DealId { get; set; }
        public Deal? Deal { get; set; }
        public string? Text { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        /// <summary>
        /// This hides BaseModel.CreatedAt with the same UTC default, so code holding the object as
        /// BaseModel sees the base property.
        /// </summary>
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;

    }
}
