namespace syreren.Models
{
    public class Reason : BaseModel
    {
        public int ReasonType { get; set; }
        public string Remarks { get; set; }
        public string Title { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public ICollection<DealReason>? DealReasons { get; set; }
    }
}
