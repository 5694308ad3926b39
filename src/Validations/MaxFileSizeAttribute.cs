/*
 * Validation rule that rejects an uploaded form file larger than a byte limit, and also rejects a
 * missing file.
 */
using Microsoft.AspNetCore.Http;
using System.ComponentModel.DataAnnotations;

namespace syreren.Validations
{
    public class MaxFileSizeAttribute : ValidationAttribute
    {
        private readonly int _maxSize;

        public MaxFileSizeAttribute(int maxSize)
        {
            _maxSize = maxSize;
        }

        protected override ValidationResult IsValid(object value, ValidationContext validationContext)
        {
            var file = value as IFormFile;
            if (file == null)
            {
                return new ValidationResult("Invalid file! The provided file in invalid.");
            }

            var fileSize = file.Length;
            // A file exactly at the limit passes.
            if (fileSize > _maxSize)
            {
                // The message shows the limit in whole megabytes by integer division: 5242880
                // bytes gives 5, and 1500000 gives 1.
                return new ValidationResult($"The file size cannot exceed {_maxSize / 1024 / 1024} MB.");
            }

            return ValidationResult.Success;
        }
    }
}
