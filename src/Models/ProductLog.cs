namespace syreren.Models
{
    public class ProductLog : BaseModel
    {
        public Guid ProductId { get; set; }
        public string Text { get; set; }
        public Guid UserId { get; set; }
        public Product? Product { get; set; }
        public User? User { get; set; }
    }
}
