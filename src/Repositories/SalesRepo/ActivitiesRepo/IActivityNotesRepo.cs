using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public interface IActivityNotesRepo
    {
        Task<ResponseType> AddNotes(AddActivityNoteDto dto);
        Task<ResponseType> UpdateNotes(Guid Id, UpdateActivityNoteDto dto);
        Task<ResponseType> GetNotes(Guid activityId, PaginationFilter paginationFilter, string? search, int? sortBy);
        Task<ResponseType> DeleteNotes(Guid Id);
    }
}
