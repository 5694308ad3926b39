namespace syreren.DTO.Global.ListDto.OrganizationDtos
{
    public class AddOrganizationAttachmentDto
    {
        public IFormFile File { get; set; }
        public string? Description { get; set; }
        public Guid OrganizationId { get; set; }
    }

    public class AddOrganizationNoteDto
    {
        public Guid OrganizationId { get; set; }
        public string note { get; set; }
    }

    public class ViewOrganizationListDto
    {
        public Guid Id { get; set; }
        public string? OrganizationName { get; set; }
        public string? Email { get; set; }
        public string? Website { get; set; }
        public string? PhoneNumber { get; set; }
        public string? CountryCode { get; set; }
        public string? Address { get; set; }
        public string? CreatedByName { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
        public List<Guid>? teamIds { get; set; }
        public List<Guid>? userIds { get; set; }
    }

    /// <summary>
    /// New position and visibility of one list column (contact or deal display field).
    /// </summary>
    public class UpdateDisplayFields
    {
        public Guid FieldId { get; set; }
        public bool IsDisplayed { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// Custom field values sent with a product create/update request; no code reads their members.
    /// </summary>
    public class CustomFields
    {
    }
}
