using System.ComponentModel.DataAnnotations;

namespace syreren.Filters
{
    /// <summary>
    /// While the bool property named by otherProperty is true, the value must be a readable time.
    /// </summary>
    public class ConditionalTimeValidationAttribute : ValidationAttribute
    {
        private readonly string _otherProperty;

        public ConditionalTimeValidationAttribute(string otherProperty)
        {
            _otherProperty = otherProperty;
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            var other = validationContext.ObjectInstance.GetType().GetProperty(_otherProperty)?.GetValue(validationContext.ObjectInstance);
            if (other is not true || DateTime.TryParse(value?.ToString(), out _)) return ValidationResult.Success;
            return new ValidationResult(ErrorMessage ?? $"{validationContext.DisplayName} must be a valid time when {_otherProperty} is set.");
        }
    }
}
