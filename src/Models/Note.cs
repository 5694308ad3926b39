namespace syreren.Models
{
    public class Note : BaseModel
    {
        public Guid? ActivityId { get; set; }
        public Guid? ContactId { get; set; }
        public Guid? DealId { get; set; }
        public string Notes { get; set; }
        public Guid? OrganizationId { get; set; }
        public Guid? UserId { get; set; }
        public Activity? Activity { get; set; }
        public Contact? Contact { get; set; }
        public Deal? Deal { get; set; }
        public Organization? Organization { get; set; }
        public User? User { get; set; }
    }
}
