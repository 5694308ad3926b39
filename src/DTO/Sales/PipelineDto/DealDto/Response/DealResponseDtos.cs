namespace syreren.DTO.Sales.PipelineDto.DealDto.Response
{
    /// <summary>
    /// One deal with its board, type, organization, teams, users, contacts, tags, custom fields
    /// and latest reason. Dates come as display strings in the user's format.
    /// </summary>
    public class GetDealResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid BoardId { get; set; }
        public string PipelineName { get; set; }
        public string Amount { get; set; }
        public string ClosingDate { get; set; }
        public string _closingDate { get; set; }
        public string Description { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string FormattedCreatedAt { get; set; }
        public string FormattedUpdatedAt { get; set; }
        public int Index { get; set; }
        public string LastModifiedOn { get; set; }
        public BoardDealViewResponseDto Board { get; set; }
        public DealTypeViewResponseDto? DealType { get; set; }
        public GetDealContactOrganizationResponseDto? Organization { get; set; }
        public List<GetDealTeamResponseDto> Teams { get; set; }
        public List<Guid>? teamIds { get; set; }
        public List<GetDealUserResponseDto> Users { get; set; }
        public List<Guid>? userIds { get; set; }
        public List<GetDealContactResponseDto> Contacts { get; set; }
        public List<ViewDealTag> DealTags { get; set; }
        public List<CustomFieldOrganizationDto> CustomFields { get; set; }
        public BoardDealReasonViewResponseDto? DealReasons { get; set; }
    }

    public class DealTypeViewResponseDto
    {
        public Guid? Id { get; set; }
        public string Name { get; set; }
    }

    public class GetDealContactOrganizationResponseDto
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? PhoneNumber { get; set; }
        public string? Website { get; set; }
        public string? Description { get; set; }
        public string? Address { get; set; }
        public string? Email { get; set; }
    }

    public class GetDealContactResponseDto
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public GetDealContactOrganizationResponseDto? Organization { get; set; }
    }

    public class ViewDealTag
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class BoardDealReasonViewResponseDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid? RemarkId { get; set; }
    }

    /// <summary>
    /// Data of a deal delete or move response; the status and message say everything.
    /// </summary>
    public class DeleteDealResponseType
    {
    }

    /// <summary>
    /// Data of a positions update response; the status and message say everything.
    /// </summary>
    public class UpdateDealPositionResponse
    {
    }
}
