/*
 * Describes one custom field and its value: its type and optional subtype, required and encrypted
 * flags, a single value or a multi-value array, and a default value.
 */
using System;

namespace syreren.DTO
{
    public class CustomFieldOrganizationDto
    {
        public Guid? fieldId { get; set; }
        public Guid? id { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public string FieldValue { get; set; }
        public bool IsRequired { get; set; }
        public string CustomFieldType { get; set; }
        public string? SubType { get; set; }
        /// <summary>
        /// Starts at 0 rather than null unless the sender sets null explicitly.
        /// </summary>
        public int? PhoneCharacterLength { get; set; } = 0;
        public bool IsEncrypted { get; set; }
        public string[] FieldMultiValue { get; set; }
        public string DefaultValue { get; set; }
    }
}
