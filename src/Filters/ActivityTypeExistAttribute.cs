using System.ComponentModel.DataAnnotations;
using syreren.Configurations;

namespace syreren.Filters
{
    /// <summary>
    /// Fails validation when an activity type id is given and no activity type has it.
    /// </summary>
    public class ActivityTypeExistAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString())) return ValidationResult.Success;
            var context = (DatabaseContext)validationContext.GetService(typeof(DatabaseContext))!;
            return Guid.TryParse(value.ToString(), out var id) && context.ActivityTypes.Any(t => t.Id == id)
                ? ValidationResult.Success
                : new ValidationResult(ErrorMessage ?? "No such activity type found!");
        }
    }
}
