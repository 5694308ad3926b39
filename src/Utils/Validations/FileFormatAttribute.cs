/*
 * Validation rule that passes only an uploaded form file whose extension matches one of the given
 * formats, ignoring case.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Http;

namespace syreren.Utils.Validations
{
    public class FileFormatAttribute : ValidationAttribute
    {
        private readonly string[] _validFormats;

        public FileFormatAttribute(params string[] validFormats)
        {
            _validFormats = validFormats;
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            // Anything that is not a file, including null, falls through to the failure message.
            if (value is IFormFile file)
            {
                var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
                // Matching ignores case but needs the leading dot: ".PDF" matches ".pdf", while
                // "pdf" never matches.
                if (Array.Exists(_validFormats, format => format.Equals(extension, StringComparison.OrdinalIgnoreCase)))
                {
                    return ValidationResult.Success;
                }
            }

            return new ValidationResult($"The provided file is not allowed! You can try again with the following formats: {string.Join(", ", _validFormats)}");
        }
    }
}
