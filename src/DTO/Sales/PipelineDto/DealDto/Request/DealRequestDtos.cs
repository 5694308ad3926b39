using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Sales.PipelineDto.DealTag;

namespace syreren.DTO.Sales.PipelineDto.DealDto.Request
{
    /// <summary>
    /// A new deal. teamIds and userIds are exclusive; a Won or Loss board needs reasonId.
    /// </summary>
    public class CreateDealRequestDto
    {
        public string name { get; set; }
        public double? amount { get; set; }
        public string description { get; set; } = string.Empty;
        public DateTime closingDate { get; set; }
        public Guid boardId { get; set; }
        public Guid? dealTypeId { get; set; }
        public string? organizationId { get; set; }
        public Guid? reasonId { get; set; }
        public string? ReasonRemarkId { get; set; }
        public IList<Guid>? teamIds { get; set; } = new List<Guid>();
        public IList<Guid>? userIds { get; set; } = new List<Guid>();
        public IList<Guid>? contactIds { get; set; }
        public IList<ListOfTags>? tags { get; set; }
        public List<CustomFieldValueDto>? customFields { get; set; }
    }

    /// <summary>
    /// New values of a deal; a missing closingDate becomes now.
    /// </summary>
    public class UpdateDealRequestDto
    {
        public string name { get; set; }
        public double? amount { get; set; }
        public string description { get; set; } = string.Empty;
        public DateTime? closingDate { get; set; }
        public Guid boardId { get; set; }
        public Guid? dealTypeId { get; set; }
        public string? organizationId { get; set; }
        public Guid? reasonId { get; set; }
        public string? ReasonRemarkId { get; set; }
        public IList<Guid>? teamIds { get; set; }
        public IList<Guid>? userIds { get; set; }
        public IList<Guid> contactIds { get; set; } = new List<Guid>();
        public IList<ListOfTags> tags { get; set; } = new List<ListOfTags>();
        public List<CustomFieldValueDto>? customFields { get; set; }
    }

    public class MoveToBoardDto
    {
        public Guid DealId { get; set; }
        public Guid PipelineId { get; set; }
        public Guid BoardId { get; set; }
        public string? ReasonId { get; set; }
        public string? ReasonRemarkId { get; set; }
    }

    /// <summary>
    /// Every board of a pipeline in its new order, each with its deals in their new order.
    /// </summary>
    public class UpdateDealPositionRequestDto
    {
        public List<BoardDealsPositionDto> Boards { get; set; } = new();
    }

    public class BoardDealsPositionDto
    {
        public Guid BoardId { get; set; }
        public List<DealPositionDto> Deals { get; set; } = new();
    }

    public class DealPositionDto
    {
        public Guid DealId { get; set; }
    }
}
