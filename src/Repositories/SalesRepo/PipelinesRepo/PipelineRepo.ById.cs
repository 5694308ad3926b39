/*
 * Loads one pipeline owned by the caller's parent account and returns it with its deals shaped for
 * a grid or a table view, plus the parent's deal display columns and paging data. The display type
 * is checked first, then the user id from the token is mapped to a parent id, and that parent id
 * scopes every query that follows. Grid data comes from GetGridDeals, and table data comes from
 * GetTableDeals. The table path also reads the shared field _tableDealsCount, which that call
 * leaves behind. Failures are reported through StatusCode and Message rather than thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.Utils.Enums;
using syreren.Utils;
using syreren.Utils.Helper;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Utils.Enums.RoleEnums;


namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// Callers get 409 for a bad display type, 404 for an unknown or foreign pipeline, 500 for
        /// any exception and 200 otherwise, with Data set only on 200.
        /// </summary>
        public async Task<DynamicResponseType<PiplelineDisplayTypeResponse>> GetPipelineById(
            Guid pipelineId, 
            PaginationFilter paginationFilter, 
            string displayType,
            string activityType, 
            DealFilterBy? filter = null, 
            string? order = null, 
            string? sortBy = null, 
            string? searchBy = null, 
            string? searchQuery = null)
        {
            var response = new DynamicResponseType<PiplelineDisplayTypeResponse>();
            // This one filter drives both the table query's paging and the PaginationData built
            // below, so the page reported always matches the page fetched.
            var pagination = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);   // getPagination attributes
            // Only the table branch changes this, so grid results report TotalCount 0, TotalPages
            // 0 and HasNext false. For a table with page 2, size 10 and 25 deals, HasNext is 20 <
            // 25, which is true, and TotalPages is ceil(2.5) = 3.
            int totalCount = 0;

            try
            {
                // validate display type -> return error message if invalid
                if (displayType != "grid" && displayType != "table")
                {
                    // The comparison is case-sensitive, so "Grid" or "TABLE" is rejected here.
                    response.StatusCode = 409;
                    response.Message = "The provided display type is invalid! Please ensure that you are using either 'grid' or 'table' display type.";
                    return response;
                }

                var userId = _jwt.ExtractUserId();
                var extractParentId = new ExtractParentId(_context);
                // Ownership is checked against the parent id, not the caller's own id, so every
                // user under the same parent can see the same pipelines.
                Guid parentId = await extractParentId.GetParentIdAsync(userId);

                // fetch pipeline
                var pipeline = await _context.Pipelines
                                .AsNoTracking()
                                .Where(p => p.Id == pipelineId && p.UserId == parentId)
                                .Include(p => p.Boards)
                                .AsSplitQuery()
                                .FirstOrDefaultAsync();
                
                // A pipeline that exists but belongs to another parent also ends up here, so both
                // cases look identical to the caller.
                if (pipeline == null)
                {
                    response.StatusCode = 404;
                    response.Message = "No such pipeline found!";
                    return response;
                }

                // get grid / table display type data
                PipelineDetailResponse? gridResponse = null;
                IEnumerable<GetDealTableResponseDto>? tableResponse = null;

                switch (displayType)
                {
                    case "grid":
                        gridResponse = await GetGridDeals(pipelineId, parentId, activityType, filter);
                        break;
                    case "table":
                        // _tableDealsCount is set by this call as instance state, so it has to be
                        // read after the await and before anything else can overwrite it.
                        tableResponse = await GetTableDeals(
                                        pipelineId,
                                        parentId,
                                        activityType,
                                        pagination,
                                        filter,
                                        order,
                                        sortBy,
                                        searchBy,
                                        searchQuery);
                        // The deals the table kept under every filter and search, before paging.
                        totalCount = _tableDealsCount;
                        break;
                }

                response.StatusCode = 200;
                response.Message = "Pipeline fetched successfully!";

                // fetch columns names
                var tmpColumns = await _context.DealDisplayFields
                                        .Where(x => x.UserId == parentId)
                                        .OrderBy(x => x.Index)
                                        .Select(x => (object)new
                                        {
                                            // Columns are scoped to the parent and ordered by
                                            // Index, and they are returned as anonymous objects
                                            // for both display types.
                                            x.IsCustomField,
                                            x.Id,
                                            x.Name,
                                            x.IsDisplayed,
                                            x.Index
                                        }).ToListAsync();

                // create final response
                response.Data = new PiplelineDisplayTypeResponse
                {
                    Id = pipeline.Id,
                    Name = pipeline.Name,
                    HasChildren = false,

                    Columns = tmpColumns,
                    ResponseGrid = gridResponse,
                    ResponseTable = tableResponse,
                    PaginationData = new PaginationData
                    {
                        HasNext = (pagination.PageNumber * pagination.PageSize < totalCount),
                        HasPrevious = (pagination.PageNumber > 1),
                        CurrentPage = pagination.PageNumber,
                        TotalCount = totalCount,
                        TotalPages = (int)(Math.Ceiling(totalCount / (double)pagination.PageSize))
                    },
                };
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                // The inner message is preferred because wrapped exceptions, such as database
                // update errors, usually carry the useful detail there.
                response.Message = e.InnerException?.Message ?? e.Message;
            }

            return response;
        }
    }
}
