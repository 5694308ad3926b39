namespace syreren.Models
{
    public class ProductCustomField : BaseModel
    {
        public Guid? CustomFieldProductId { get; set; }
        public string? FieldValue { get; set; }
        public Guid? ProductId { get; set; }
        public CustomFieldProduct? CustomFieldProduct { get; set; }
        public Product? Product { get; set; }
    }
}
