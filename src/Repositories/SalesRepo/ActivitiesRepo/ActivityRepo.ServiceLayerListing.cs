/*
 * Fetches one page of activities for the display table. The current user's id and visibility level
 * select which activities are in scope, the rows are mapped to DTOs, search, sort and filters are
 * applied, and then the total is counted and one page is read.
 */
using syreren.Data;
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Middlewares.Exceptions;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.QueryFilters.ActivitiesFilters;
using Microsoft.EntityFrameworkCore;
using syreren.Repositories.SalesRepo.ActivitiesRepo;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo;

public partial class ActivityRepo : IActivitiesRepo
{
    public async Task<ActivityDisplayTypeResponse> GetAllActivitiesAsync(
        PaginationFilter paginationFilter, string? search, string? order,
        string? sortBy, ActivityFilter? filterBy)
    {
        var userId = await _currentUserService.GetCurrentUserIdAsync();
        var visibilityLevel = await _roleService.GetVisibilityLevelAsync(userId);
        
        var activitiesInScope = await _queryFilter.GetActivitiesQueryForActivityDisplayTable(userId, visibilityLevel);
        
        var dtoQuery = _mapper.ToEntityWithRelationDtoQuery(activitiesInScope);
        var filteredData = _sortOrderFilter.ApplySortAndOrderFilters(dtoQuery, search, order, sortBy, filterBy);
        // The count is taken before paging, so the response reports the size of the whole filtered
        // set and not just this page; it runs as a separate query.
        int totalSize = filteredData.Count();
        
        // Page numbers start at 1: page 3 with size 10 skips 20 rows and returns rows 21 to 30.
        var result = await filteredData.Skip(paginationFilter.pageSize * (paginationFilter.pageNumber - 1))
            .Take(paginationFilter.pageSize)
            .ToListAsync();


        return new ActivityDisplayTypeResponse(result, paginationFilter.pageNumber, paginationFilter.pageSize, totalSize);
    }

}
