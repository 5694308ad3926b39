using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.DealNoteDto
{
    public class AddDealNoteDto
    {
        [Required]
        public Guid DealId { get; set; }
        [Required]
        public string Note { get; set; }
    }
}
