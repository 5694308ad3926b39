using System.ComponentModel.DataAnnotations;
using syreren.Configurations;

namespace syreren.Filters
{
    /// <summary>
    /// Fails validation when an activity status id is given and no status has it. Guid.Empty is
    /// the "Without Status" column and passes.
    /// </summary>
    public class ActivityStatusExistAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            if (string.IsNullOrEmpty(value?.ToString())) return ValidationResult.Success;
            var context = (DatabaseContext)validationContext.GetService(typeof(DatabaseContext))!;
            return Guid.TryParse(value.ToString(), out var id) && (id == Guid.Empty || context.ActivityStatuses.Any(s => s.Id == id))
                ? ValidationResult.Success
                : new ValidationResult(ErrorMessage ?? "No such activity status found!");
        }
    }
}
