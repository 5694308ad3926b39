namespace syreren.Models
{
    public class OrganizationLog : BaseModel
    {
        public Guid OrganizationId { get; set; }
        public string Text { get; set; }
        public Guid UserId { get; set; }
        public Organization? Organization { get; set; }
        public User? User { get; set; }
    }
}
