/*
 * Name-only body; [Required] rejects a null, empty or whitespace name.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.DealType
{
    public class AddOrUpdateDealTypeDto
    {
        [Required]
        public string Name { get; set; }
    }
}
