/*
 * Form upload for a product: a required product id as a string, an optional description and a
 * required file.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ProductDto
{
    public class AddProductAttachment
    {
        [Required]
        public string ProductId { get; set; }
        public string? Description { get; set; }
        [Required]
        public IFormFile File { get; set; }

    }
}
