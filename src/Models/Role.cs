namespace syreren.Models
{
    public class Role : BaseModel
    {
        public string Name { get; set; }
        public Guid? UserId { get; set; }
        public User? User { get; set; }
        public ICollection<Permission>? Permissions { get; set; }
        public ICollection<User>? Users { get; set; }
    }
}
