/*
 * Link row joining one contact to one team; both ids required.
 */
namespace syreren.Models
{
    public class ContactTeam : BaseModel
    {
        public Guid ContactId { get; set; }
        public Guid TeamId { get; set; }
        public Contact? Contact { get; set; }
        public Team? Team { get; set; }
    }
}
