using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public interface IActivityTaskRepo
    {
        Task<ResponseType> AddTask(CreateActivityTaskDto dto);
        Task<ResponseType> UpdateTask(Guid Id, CreateActivityTaskDto dto);
        Task<ResponseType> GetTasks(Guid activityId, string? search, int? sortBy, PaginationFilter paginationFilter);
        Task<ResponseType> DeleteTask(Guid Id);
    }
}
