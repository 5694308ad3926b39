/*
 * Link row joining one user to one deal; navigations start null.
 */
namespace syreren.Models
{
    public class DealUser : BaseModel
    {
        public Guid UserId { get; set; }
        public Guid DealId { get; set; }

        public User? User { get; set; } = null!;

        public Deal? Deal { get; set; } = null!;
    }
}
