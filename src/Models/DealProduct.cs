/*
 * A product line on a deal with price, discount and quantity; ProductId is optional, and both
 * navigations start null.
 */
namespace syreren.Models
{
    public class DealProduct : BaseModel
    {
        public Guid DealId { get; set; }
        public Guid? ProductId { get; set; }

        public Deal? Deal { get; set; } = null!;
        public Product? Product { get; set; } = null!;
        public decimal Price { get; set; }
        public decimal Discount { get; set; }
        public int Quantity { get; set; }

    }
}
