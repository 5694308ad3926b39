using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public interface IActivityAttachmentsRepo
    {
        Task<ResponseType> AddAttachment(AddActivityAttachmentDto dto);
        Task<ResponseType> UpdateAttachment(Guid Id, AddActivityAttachmentDto dto);
        Task<ResponseType> DeleteAttachment(Guid Id, Guid ActivityId);
        Task<ResponseType> GetAttachments(Guid activityId, PaginationFilter paginationFilter, string? search, AttachmentSortBy? sortBy);
        Task<ResponseType> DownloadAttachment(Guid Id);
    }
}
