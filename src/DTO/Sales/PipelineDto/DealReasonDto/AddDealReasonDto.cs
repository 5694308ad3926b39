/*
 * Links a deal to a reason and a reason remark; all three ids are marked [Required].
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.DealReasonDto
{
    public class AddDealReasonDto
    {
        [Required]
        public Guid DealId { get; set; }
        [Required]
        public Guid ReasonId { get; set; }
        [Required]
        public Guid ReasonRemarkId { get; set; }
    }
}
