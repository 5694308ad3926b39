using syreren.Filters;
using syreren.Utils.Validations;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ImportDto
{
    /// <summary>
    /// Multipart form for an activity spreadsheet import. FileFormat lists .xls, .xlsx and .csv, the
    /// formats ActivityImportWorker reads. The type id is a plain Guid, while the status id is optional.
    /// </summary>
    public class UploadActivityFileRequest
    {
        public string? PipelineId { get; set; }
        public string? DealId { get; set; }

        [Required, FileFormat(".xls", ".xlsx", ".csv")]
        public IFormFile ActivityFile { get; set; } = null!;

        [Required] 
        public Guid ActivityTypeId { get; set; }

        public Guid? ActivityStatusId { get; set; }

        public List<Guid>? UserIds { get; set; }
        public List<Guid>? TeamIds { get; set; }
    }
}
