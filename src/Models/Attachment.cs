/*
 * Metadata for a stored file: name, path, size, description and extension. Each link to a user,
 * deal, contact, organization, activity or product is optional, so one row can hang off any of
 * them.
 */
using syreren.Utils.Enums;
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class Attachment : BaseModel, ITimezoneAware
    {
        public Guid? UserId { get; set; }
        public Guid? DealId { get; set; }
        public Guid? ContactId { get; set; }
        public Guid? OrganizationId { get; set; }
        public Guid? ActivityId { get; set; }
        public Guid? ProductId { get; set; }
        public string? FileName { get; set; }
        public string? FilePath { get; set; }
        public long FileSize { get; set; }
        /// <summary>
        /// Non-nullable but uninitialized, so it stays null until assigned.
        /// </summary>
        public string Description { get; set; }
        public string? Extension { get; set; }
       
        public User? User { get; set; }
        public Deal? Deal { get; set; }
        public Contact? Contact { get; set; }
        public Organization? Organization { get; set; }
        public Activity? Activity { get; set; }
        public Product? Product { get; set; }
    }
}
