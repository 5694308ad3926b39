/*
 * Stores one custom field value as a string, tying a CustomFieldContact definition to an optional
 * contact and an optional organization.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class ContactCustomField : BaseModel
    {
        public Guid? OrganizationId { get; set; }
        public Guid? ContactId { get; set; }
        public Guid? CustomFieldContactId { get; set; }
        public string? FieldValue { get; set; }
        public CustomFieldContact? CustomFieldContact { get; set; }
        public Contact? Contact { get; set; }
        public Organization? Organization { get; set; }
    }
}
