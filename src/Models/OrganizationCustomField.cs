namespace syreren.Models
{
    public class OrganizationCustomField : BaseModel
    {
        public Guid? CustomFieldOrganizationId { get; set; }
        public string? FieldValue { get; set; }
        public Guid? OrganizationId { get; set; }
        public CustomFieldOrganization? CustomFieldOrganization { get; set; }
        public Organization? Organization { get; set; }
    }
}
