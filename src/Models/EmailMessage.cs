/*
 * Links a mail message id to an Email row and optionally to a deal, organization or contact. Every
 * link here is nullable, so a row can exist with none of them set.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class EmailMessage : BaseModel
    {
        public string? MessageId { get; set; }
        public Guid? EmailId { get; set; }
        public Email? Email { get; set; }
        public Guid? DealId { get; set; }
        public Deal? Deal { get; set; }
        public Guid? OrganizationId { get; set; }
        public Organization? Organization { get; set; }
        public Guid? ContactId { get; set; }
        public Contact? Contact { get; set; }
    }
}
