using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.PipelineDto.DealNoteDto
{
    public class UpdateDealNoteDto
    {
        [Required]
        public string Note { get; set; }
    }
}
