using System.ComponentModel.DataAnnotations;
using syreren.Configurations;

namespace syreren.Filters
{
    /// <summary>
    /// Fails validation when no team has the given id.
    /// </summary>
    public class TeamExistsAttribute : ValidationAttribute
    {
        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            var context = (DatabaseContext)validationContext.GetService(typeof(DatabaseContext))!;
            return value is Guid id && context.Teams.Any(t => t.Id == id)
                ? ValidationResult.Success
                : new ValidationResult(ErrorMessage ?? "No such team found!");
        }
    }
}
