namespace syreren.Models
{
    public class Tag : BaseModel
    {
        public string Name { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public ICollection<DealTag>? DealTags { get; set; }
    }
}
