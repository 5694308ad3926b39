/*
 * Validation rule that makes a property required only while another property of the same object
 * holds a given boolean.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.Utils.Validations
{
    public class ConditionalRequiredAttribute : ValidationAttribute
    {
        private readonly string _dependentPropertyName;
        private readonly bool _condition;

        public ConditionalRequiredAttribute(string dependentPropertyName, bool condition)
        {
            _dependentPropertyName = dependentPropertyName;
            _condition = condition;
        }

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            // Looks the sibling up by name through reflection; an unknown name yields null, which
            // is not a bool, so the field is then never required.
            var dependentProperty = validationContext.ObjectInstance
                .GetType().GetProperty(_dependentPropertyName)
                ?.GetValue(validationContext.ObjectInstance);

            if (dependentProperty is bool boolValue && boolValue == _condition)
            {
                // If the condition is met, the field is required
                if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return new ValidationResult(ErrorMessage ?? $"{validationContext.DisplayName} is required.");
                }
            }

            // If the condition is not met, no validation is required
            return ValidationResult.Success;
        }
    }


}
