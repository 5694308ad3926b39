/*
 * Product-in-deal bodies. AddProductInDealDto carries an id with pipeline and deal ids,
 * CreateProductInDealDto carries a product code and name, and UpdateProductInDealDto carries a
 * name and a string product id. All three carry a price, a discount and a quantity, and each price
 * is marked with [Required] and the custom [PriceGreaterThanZero] attribute.
 */
using syreren.Filters;
using System;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ProductDto
{
    public class AddProductInDealDto
    {
        public Guid id { get; set; }
        public Guid pipelineId { get; set; }
        public Guid dealId { get; set; }
        [Required]
        [PriceGreaterThanZero]
        public decimal price { get; set; }
        /// <summary>
        /// Discount and quantity carry no attributes and bind as 0 when omitted.
        /// </summary>
        public decimal Discount { get; set; }
        public int quantity { get; set; }
    }
    public class CreateProductInDealDto
    {
        [Required]
        public Guid pipelineId { get; set; }
        [Required]
        public Guid dealId { get; set; }


        [Required]
        [Display(Name = "product code")]
        public string productCode { get; set; }
        [Required]
        public string name { get; set; }
        [Required]
        [PriceGreaterThanZero]
        public decimal price { get; set; }
        public decimal Discount { get; set; }
        public int quantity { get; set; }
    }

    public class UpdateProductInDealDto
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string productId { get; set; }
        public string? dealId { get; set; }

        [Required]
        [PriceGreaterThanZero]
        public decimal price { get; set; }
        public decimal Discount { get; set; }
        public int quantity { get; set; }
    }

}
