/*
 * Defines one contact custom field, optionally per user. It holds the field name, type and
 * subtype, required and encrypted flags, a phone length, multi-value strings, a default and a used
 * flag. Each stored value lives in a ContactCustomField row pointing here.
 */
using syreren.Utils.Enums.CustomFields;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class CustomFieldContact : BaseModel
    {
        public Guid? UserId { get; set; }
        public string FieldName { get; set; } = string.Empty;
        public bool IsRequired { get; set; }
        public CustomFieldType? CustomFieldType { get; set; }
        public SubType? SubType { get; set; }
        public bool IsEncrypted { get; set; }
        public int? PhoneCharacterLength { get; set; } = 0;
        public string[]? FieldMultiValue { get; set; }
        public string? DefaultValue { get; set; }
        public bool IsUsed { get; set; } = false;
        public int Index { get; set; }

        public ICollection<ContactCustomField>? ContactCustomFields { get; set; }
        public User? User { get; set; }

    }
}
