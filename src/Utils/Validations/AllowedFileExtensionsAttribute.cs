/*
 * Data-annotation rule that accepts an uploaded form file only when its lowercased extension, dot
 * included, is one of the configured strings.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.Utils.Validations
{
    using Microsoft.AspNetCore.Http;
    using System.ComponentModel.DataAnnotations;
    using System.IO;

    public class AllowedFileExtensionsAttribute : ValidationAttribute
    {
        private readonly string[] _extensions;

        public AllowedFileExtensionsAttribute(string[] extensions)
        {
            _extensions = extensions;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var file = value as IFormFile;
            // A missing file fails here instead of being skipped.
            if (file == null)
            {
                return new ValidationResult("Invalid file! The provided file is invalid.");
            }

            // Lowercasing lets ".PNG" match ".png", but the match is exact, so the configured
            // entries must be lowercase and carry the leading dot; "png" never matches.
            var extension = Path.GetExtension(file.FileName)?.ToLower();
            if (_extensions.Contains(extension))
            {
                return ValidationResult.Success;
            }

            return new ValidationResult($"Only the following file types are allowed: {string.Join(", ", _extensions)}.");
        }
    }
}
