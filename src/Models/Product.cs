namespace syreren.Models
{
    public class Product : BaseModel
    {
        public Guid CreatedById { get; set; }
        public bool IsDeleted { get; set; }
        public string Name { get; set; }
        public Guid PipelineId { get; set; }
        public decimal Price { get; set; }
        public string ProductId { get; set; }
        public string Status { get; set; }
        public Guid? UserId { get; set; }
        public User? CreatedBy { get; set; }
        public Pipeline? Pipeline { get; set; }
        public User? User { get; set; }
        public ICollection<DealProduct>? DealProducts { get; set; }
        public ICollection<ProductCustomField>? ProductCustomFields { get; set; }
        public ICollection<ProductLog>? Logs { get; set; }
    }
}
