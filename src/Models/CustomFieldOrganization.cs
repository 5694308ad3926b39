/*
 * Defines one organization custom field, optionally per user, with name, type, subtype, required
 * and encrypted flags and a default. PhoneCharacterLength starts at 0, so it is null only when set
 * explicitly. Values live in OrganizationCustomField rows.
 */
using syreren.Utils.Enums.CustomFields;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class CustomFieldOrganization : BaseModel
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

        public ICollection<OrganizationCustomField>? OrganizationCustomFields { get; set; }
        public User? User { get; set; }

    }
}
