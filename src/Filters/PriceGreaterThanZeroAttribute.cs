using System.ComponentModel.DataAnnotations;

namespace syreren.Filters
{
    /// <summary>
    /// Accepts only a decimal price above zero.
    /// </summary>
    public class PriceGreaterThanZeroAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (value is decimal price && price > 0)
            {
                return ValidationResult.Success;
            }
            return new ValidationResult("Price must be greater than zero.");
        }
    }
}
