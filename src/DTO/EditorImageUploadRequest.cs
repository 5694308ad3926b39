using Microsoft.AspNetCore.Http;

namespace syreren.DTO
{
    /// <summary>
    /// The name Upload is what model binding matches against the multipart form field name.
    /// </summary>
    public class EditorImageUploadRequest
    {
        public IFormFile Upload { get; set; }
    }
}
