/*
 * Defines one deal custom field with the same shape as the contact version: name, type, subtype,
 * flags, phone length, multi-values, default and Index. Values are kept in DealCustomField rows
 * that point here.
 */
using syreren.Utils.Enums.CustomFields;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class CustomFieldDeal : BaseModel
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

        public ICollection<DealCustomField>? DealCustomFields { get; set; }
        public User? User { get; set; }

    }
}
