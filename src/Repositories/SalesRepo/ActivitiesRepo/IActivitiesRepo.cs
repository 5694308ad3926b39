using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Utils.Enums;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo;

public interface IActivitiesRepo
{
    /// <summary>
    /// Returns one page of in-scope activities plus the total match count for the given paging,
    /// search, sort and filter.
    /// </summary>
    Task<ActivityDisplayTypeResponse>
        GetAllActivitiesAsync(PaginationFilter paginationFilter,
            string? search, string? order, string? sortBy, ActivityFilter? filterBy);
}
