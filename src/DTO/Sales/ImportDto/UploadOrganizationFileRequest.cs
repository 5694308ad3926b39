/*
 * Multipart form for an organization import accepting .xls, .xlsx or .csv, plus optional user and
 * team id lists.
 */
using syreren.Utils.Validations;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ImportDto
{
    public class UploadOrganizationFileRequest
    {
        [Required, FileFormat(".xls", ".xlsx", ".csv")]
        public IFormFile OrganizationFile { get; set; } = null!;

        public List<Guid>? UserIds { get; set; }
        public List<Guid>? TeamIds { get; set; }
    }
}
