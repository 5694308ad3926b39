/*
 * Pairs a deal id with a tag name, both marked [Required].
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.DealTag
{
    public class AddDealTagDto
    {
        [Required]
        public Guid DealId { get; set; }
        [Required]
        public string TagName { get; set; }
    }
}
