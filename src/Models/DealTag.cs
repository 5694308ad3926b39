/*
 * Link row joining a tag to a deal; both ids are optional and both navigations start null.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class DealTag : BaseModel
    {
        public Guid? TagId { get; set; }
        public Tag? Tag { get; set; } = null!;
        public Guid? DealId { get; set; }
        public Deal? Deal { get; set; } = null!;
    }
}
