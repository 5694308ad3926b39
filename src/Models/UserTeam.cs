namespace syreren.Models
{
    public class UserTeam : BaseModel
    {
        public Guid TeamId { get; set; }
        public Guid UserId { get; set; }
        public Team? Team { get; set; }
        public User? User { get; set; }
    }
}
