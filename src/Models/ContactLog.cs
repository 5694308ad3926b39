/*
 * One text entry in a contact's log, tied to a user; both ids are required.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class ContactLog : BaseModel, ITimezoneAware
    {
        public Guid ContactId { get; set; }
        public Contact? Contact { get; set; }
        public string? Text { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }

    }
}
