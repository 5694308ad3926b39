/*
 * One custom field value stored as a string, linking a deal to its CustomFieldDeal definition
 * through optional ids.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class DealCustomField : BaseModel
    {
        public string? FieldValue { get; set; }
        public Guid? DealId { get; set; }
        public Guid? CustomFieldDealId { get; set; }

        public CustomFieldDeal? CustomFieldDeal { get; set; }
        public Deal? Deal { get; set; }

    }
}
