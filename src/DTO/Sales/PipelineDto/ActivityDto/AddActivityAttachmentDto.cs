/*
 * Form input that attaches an uploaded file, with a description, to an activity whose identifier
 * must pass ValidGuid.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Filters;

namespace syreren.DTO.Sales.PipelineDto.ActivityDto
{
    public class AddActivityAttachmentDto
    {
        [Required]
        [ValidGuid]
        public string ActivityId { get; set; }
        /// <summary>
        /// Description has no validation attribute, unlike the other two properties.
        /// </summary>
        public string Description { get; set; }
        [Required]
        public IFormFile File { get; set; }
    }
}
