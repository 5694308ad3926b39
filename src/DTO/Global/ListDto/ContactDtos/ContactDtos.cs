namespace syreren.DTO.Global.ListDto.ContactDtos
{
    /// <summary>
    /// A new contact. teamIds and userIds are exclusive; dealId (when set) links the contact to a deal.
    /// </summary>
    public class AddContactDto
    {
        public string firstName { get; set; }
        public string? lastName { get; set; }
        public string? email { get; set; }
        public string? phone { get; set; }
        public string countryCode { get; set; }
        public string? title { get; set; }
        public Guid? organizationId { get; set; }
        public string? dealId { get; set; }
        public List<Guid> teamIds { get; set; } = new();
        public List<Guid> userIds { get; set; } = new();
        public List<CustomFieldValueDto> CustomFields { get; set; } = new();
    }

    public class UpdateContactDto
    {
        public string firstName { get; set; }
        public string? lastName { get; set; }
        public string? email { get; set; }
        public string? phone { get; set; }
        public string countryCode { get; set; }
        public string? title { get; set; }
        public Guid? organizationId { get; set; }
        public List<Guid> teamIds { get; set; } = new();
        public List<Guid> userIds { get; set; } = new();
        public List<CustomFieldValueDto>? CustomFields { get; set; }
    }

    /// <summary>
    /// key is the custom field's Id, value the entered value.
    /// </summary>
    public class CustomFieldValueDto
    {
        public Guid key { get; set; }
        public string? value { get; set; }
    }

    public class AddContactAttachmentDto
    {
        public IFormFile File { get; set; }
        public string Description { get; set; }
        public Guid ContactId { get; set; }
    }

    public class AddContactNoteDto
    {
        public Guid ContactId { get; set; }
        public string note { get; set; }
    }

    public class OrganizationMiniDto
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
    }

    public class ViewContactListDto
    {
        public Guid Id { get; set; }
        public string firstName { get; set; }
        public string? lastName { get; set; }
        public string? email { get; set; }
        public string? phone { get; set; }
        public string countryCode { get; set; }
        public string? title { get; set; }
        public bool isActive { get; set; }
        public DateTime createdAt { get; set; }
        public DateTime updatedAt { get; set; }
        public string FormatedCreatedAt { get; set; }
        public string FormatedUpdatedAt { get; set; }
        public OrganizationMiniDto? Organization { get; set; }
        public List<Guid>? teamIds { get; set; }
        public List<Guid>? userIds { get; set; }
        public List<CustomFieldOrganizationDto> CustomFields { get; set; }
    }

    public class ViewContactDropdownDto
    {
        public Guid id { get; set; }
        public string firstName { get; set; }
        public string? lastName { get; set; }
        public string? email { get; set; }
        public string? phone { get; set; }
    }

    public class ViewDealsInContactDto
    {
        public Guid Id { get; set; }
        public Guid PipelineId { get; set; }
        public string PipelineName { get; set; }
        public string Name { get; set; }
        public string ClosingDate { get; set; }
        public string Amount { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
    }

    /// <summary>
    /// Attachment row of a contact or organization; FilePath is replaced by a signed download URL.
    /// </summary>
    public class ViewAttachmentsDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string? FileName { get; set; }
        public string? FilePath { get; set; }
        public long FileSize { get; set; }
        public string? FileExtension { get; set; }
        public string Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
    }

    public class ViewContactNotesDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Note { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
    }

    public class ViewContactLogs
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Text { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
    }
}
