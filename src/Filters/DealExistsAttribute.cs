using System.ComponentModel.DataAnnotations;
using syreren.Configurations;

namespace syreren.Filters
{
    /// <summary>
    /// Fails validation when a deal id is given and no deal has it.
    /// </summary>
    public class DealExistsAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString())) return ValidationResult.Success;
            var context = (DatabaseContext)validationContext.GetService(typeof(DatabaseContext))!;
            return Guid.TryParse(value.ToString(), out var id) && context.Deals.Any(d => d.Id == id)
                ? ValidationResult.Success
                : new ValidationResult(ErrorMessage ?? "No such deal found!");
        }
    }
}
