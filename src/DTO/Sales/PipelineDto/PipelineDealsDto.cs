/*
 * Shapes pipelines for display. PiplelineDisplayTypeResponse carries a pipeline, its children, a
 * board grid and a flat table of deals, plus activity counts and paging data. PipelineDealsDto
 * gives a lighter tree of labelled deals for a pipeline and each child pipeline.
 * PipelineBoardDeals is one deal entry; it holds contacts, teams and users both as single strings
 * and as typed lists.
 */
using syreren.DTO.Sales.PipelineDto.DealDto.Response;

namespace syreren.DTO.Sales.PipelineDto
{
    public class PipelineDealsDto
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public List<DealInPipelineDto> Deals { get; set; }
        public List<ChildPipelineDto> ChildPipelines { get; set; }
    }
    public class DealInPipelineDto
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
    }
    public class ChildPipelineDto
    {
        public Guid Id { get; set; }
        public string Label { get; set; }
        public List<DealInPipelineDto> Deals { get; set; }
    }
    public class PiplelineDisplayTypeResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool HasChildren { get; set; }
        /// <summary>
        /// Typed as List&lt;object&gt;, so each column may be any serializable shape.
        /// </summary>
        public List<object> Columns { get; set; }
        public IList<PipelineList> Children { get; set; }
        /// <summary>
        /// The grid view and the table view sit side by side, and either can be left null.
        /// </summary>
        public PipelineDetailResponse ResponseGrid { get; set; }
        public IEnumerable<GetDealTableResponseDto> ResponseTable { get; set; }
        public ActivitiesCountsDto ActivitiesCounts { get; set; }
        public Pagination.PaginationData PaginationData { get; set; }
    }

    public class ActivitiesCountsDto
    {
        public int Todays { get; set; }
        public int Without { get; set; }
        public int OverDue { get; set; }
    }
    public class PipelineList
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
    }
    public class PipelineDetailResponse
    {
        public List<PipelineBoardResponseDto> Boards { get; set; }
    }
    public class PipelineBoardDeals
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Integer ordering value that defaults to 0 when not set.
        /// </summary>
        public int Index { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Amount and ClosingDate are strings, so any formatting is done before the values land
        /// here.
        /// </summary>
        public string Amount { get; set; }
        public string? Description { get; set; }
        public string? Tags { get; set; }
        public string? Contacts { get; set; }
        public string? Teams { get; set; }
        public string? Users { get; set; }
        public string ClosingDate { get; set; }
        public DateTime CreatedAt { get; set; }

        public DateTime UpdatedAt { get; set; }

        public string FormattedCreatedAt { get; set; }

        public string FormattedUpdatedAt { get; set; }

        public string Organization { get; set; }
        /// <summary>
        /// Null until an activity time is set; lastActivityTextKey is an int and defaults to 0.
        /// </summary>
        public DateTime? lastActivityTime { get; set; } = null;
        public string? lastActivityText { get; set; } = null;
        public int lastActivityTextKey { get; set; }

        public GetDealReasonDto DealReason { get; set; }
        public List<GetDealTeamResponseDto> TeamsList { get; set; }
        public List<GetDealUserResponseDto> UsersList { get; set; }
        public List<DealContactResponseDto> ContactsList { get; set; }
        public LatestActivityDto LatestActivity { get; set; } = null;
    }
    public class GetDealReasonDto
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        /// <summary>
        /// The remark fields are nullable, so a reason can come without a remark.
        /// </summary>
        public Guid? RemarkId { get; set; }
        public string? RemarkName { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
