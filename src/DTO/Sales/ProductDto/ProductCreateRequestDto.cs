/*
 * The create and update bodies for a product share one shape. Each has a string product id, a
 * name, a price marked with [PriceGreaterThanZero], a status, a pipeline id and a list of custom
 * fields.
 */
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.Filters;
using syreren.Utils.Enums;
using Microsoft.EntityFrameworkCore.ChangeTracking.Internal;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ProductDto
{
    public class ProductCreateRequestDto
    {
        [Required]
        public string ProductId { get; set; }
        [Required]
        public string Name { get; set; }

        [Required]
        [PriceGreaterThanZero]
        public decimal price { get; set; }

        /// <summary>
        /// Defaults to ProductStatus.Active when the request omits it.
        /// </summary>
        public ProductStatus Status { get; set; } = ProductStatus.Active;
        [Required]
        public Guid PipelineId { get; set; }
        /// <summary>
        /// CustomFields has no initializer, so it is null unless the body supplies it.
        /// </summary>
        public List<CustomFields> CustomFields { get; set; }
    }
    public class ProductUpdateRequestDto
    {
        [Required]
        public string ProductId { get; set; }
        [Required]
        public string Name { get; set; }

        [Required]
        [PriceGreaterThanZero]
        public decimal price { get; set; }

        public ProductStatus Status { get; set; } = ProductStatus.Active;
        [Required]
        public Guid PipelineId { get; set; }
        public List<CustomFields> CustomFields { get; set; }
    }
}
