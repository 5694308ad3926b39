/*
 * Request body adding a required note text to an activity identified by a ValidGuid-checked
 * string.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Filters;

namespace syreren.DTO.Sales.PipelineDto.ActivityDto
{
    public class AddActivityNoteDto
    {
        [Required]
        [ValidGuid]
        public string ActivityId { get; set; }
        [Required]
        public string Note { get; set; }
    }
}
