/*
 * Multipart form for a contact spreadsheet import. It accepts only .xls and .xlsx and has an
 * optional organization id and optional user and team id lists.
 */
using syreren.Filters;
using syreren.Utils.Validations;
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Sales.ImportDto
{
    public class UploadContactFileRequest
    {
        public string? OrganizationId { get; set; }

        [Required, FileFormat(".xls", ".xlsx")]
        public IFormFile ContactFile { get; set; } = null!;

        public List<Guid>? UserIds { get; set; }
        public List<Guid>? TeamIds { get; set; }
    }
}
