/*
 * Multipart form for a pipeline import, limited to .xls and .xlsx, with optional user and team id
 * lists.
 */
using syreren.Utils.Validations;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ImportDto
{
    public class UploadPipelineFileRequest
    {
        [Required, FileFormat(".xls", ".xlsx")]
        public IFormFile PipelineFile { get; set; } = null!;

        public List<Guid>? UserIds { get; set; }
        public List<Guid>? TeamIds { get; set; }
    }
}
