/*
 * A named deal type owned by a user, with the deals that use it.
 */
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class DealType : BaseModel, ITimezoneAware
    {
        public string Name { get; set; }

        public Guid UserId { get; set; }
        public User? User { get; set; }

        public ICollection<Deal>? Deals { get; set; }
    }
}
