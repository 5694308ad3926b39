/*
 * Declares the activity repository's operations. These cover a paged listing for the display
 * table, a listing wrapped in a dynamic response that also takes a display type, a status-scoped
 * paged listing, lookup by id, create, update, delete and status changes. There are also dropdown
 * data for pipeline deals and user teams.
 */
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Utils.Enums;
using syreren.Utils.Extensions;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo;

public interface IActivitiesRepo
{
    Task<ActivityDisplayTypeResponse>
        GetAllActivitiesAsync(PaginationFilter paginationFilter,
            string? search, string? order, string? sortBy, ActivityFilter? filterBy);

    Task<DynamicResponseType<ActivityDisplayTypeResponse>> GetActivities(string search, string order, string sortBy, ActivityFilter? filterBy, PaginationFilter paginationFilter, string displayType);
    Task<ResponseType> GetActivityById(Guid activityId);
    /// <summary>
    /// This GetActivities overload is told apart by its parameters: it pages activities of one
    /// statusId and takes an optional integer sort key.
    /// </summary>
    Task<DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>> GetActivities(PaginationFilter filter, string? search, ActivityFilter? filterBy, Guid statusId, int? sortBy);
    Task<ResponseType> CreateActivity(CreateActivityDto request);
    Task<ResponseType> UpdateActivity(ActivityUpdateDto activityUpdate, Guid Id);
    Task<ResponseType> DeleteActivity(Guid Id);
    Task<ResponseType> UpdateStatus(Guid Id, Guid statusId);
    Task<ResponseType> DeleteActivityStatus(Guid Id, Guid? statusId);
    Task<ResponseType> GetPipelineDealsDDL();
    Task<ResponseType> GetUsersTeams();
}
