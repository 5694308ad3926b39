/*
 * Link row joining one contact to one deal; both ids are required.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ContactDeal : BaseModel, ITimezoneAware
    {
        public Guid ContactId { get; set; }
        public Guid DealId { get; set; }
        public Deal? Deal { get; set; }
        public Contact? Contact { get; set; }
    }
}
