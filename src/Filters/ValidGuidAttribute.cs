using System.ComponentModel.DataAnnotations;

namespace syreren.Filters
{
    /// <summary>
    /// Fails validation when a given value is not a Guid; a missing value is left to [Required].
    /// </summary>
    public class ValidGuidAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            return value == null || Guid.TryParse(value.ToString(), out _)
                ? ValidationResult.Success
                : new ValidationResult(ErrorMessage ?? $"{validationContext.DisplayName} is not a valid id.");
        }
    }
}
