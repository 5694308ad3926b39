/*
 * Link row joining one team to one deal; navigations start null.
 */
namespace syreren.Models
{
    public class DealTeam : BaseModel
    {
        public Guid TeamId { get; set; }
        public Guid DealId { get; set; }

        public Team? Team { get; set; } = null!;

        public Deal? Deal { get; set; } = null!;
    }
}
