/*
 * Loads one pipeline owned by the caller's parent account and builds a response for either a grid
 * or a table view of its deals. Deal visibility rules are applied first and deal filters second,
 * and activity counts come from that filtered query. Grid mode calls GetGridDeals. Table mode
 * counts the filtered deals for pagination and calls GetTableDeals. The response also carries the
 * pipeline's direct child pipelines and the parent's display columns, and any exception is turned
 * into a 500 response.
 */
using System.ComponentModel.DataAnnotations;
using AutoMapper;
using Microsoft.EntityFrameworkCore;

using System.IdentityModel.Tokens.Jwt;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using syreren.Utils.FileHandler;
using syreren.Utils.Paginator;
using syreren.Utils.Enums;
using syreren.Utils.Validator;
using syreren.Context;
using syreren.DTO.Sales.PipelineDto;
using syreren.Utils.Filters.OperatorsFilter;
using syreren.DTO.Sales.PipelineDto.AutomationDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Pagination;
using syreren.Utils.Helper;
using ClosedXML.Excel;
using syreren.DTO.Sales.PipelinesDto.AutomationDto;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    public async Task<DynamicResponseType<PiplelineDisplayTypeResponse>> GetPipelineByIdAsync(Guid pipelineId, PaginationFilter paginationFilter, string displayType,
    DealFilterBy? filter, string activityType, string? order, string? sortBy)
    {
        var response = new DynamicResponseType<PiplelineDisplayTypeResponse>();
        // Only page number and size are copied, and this copy drives both the table query and the
        // pagination figures at the end.
        var validPaginationFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
        // Stays 0 in grid mode, so the grid response reports TotalCount 0, TotalPages 0 and
        // HasNext false.
        int? totalRecords = 0;

        try
        {
            // The comparison is case-sensitive, so "Grid" is rejected with 409 and no data.
            if (displayType != "grid" && displayType != "table")
            {
                response.StatusCode = 409;
                response.Message =
                    "The provided display type is invalid! Please ensure that you are using either 'grid' or 'table' display type.";

                return response;
            }

            // user info
            var userId = _jwt.ExtractUserId();
            // Pipelines, deals and columns are all scoped to this parent id rather than to the
            // calling user.
            var parentId = await new ExtractParentId(_context).GetParentIdAsync(userId);
            // The "Deals" visibility level decides which deals ApplyDealVisibilityFilter lets this
            // user see.
            var visibilityLevel = await new GetVisibilityLevel(_context).GetVisibilityAsync(userId, "Deals");

            // AsSplitQuery loads each included collection in its own SQL query, so two levels of
            // boards, deals and activities do not multiply into one huge joined result.
            // No-tracking keeps the read-only graph out of the change tracker.
            var pipeline = await _context.Pipelines
                .AsNoTracking()
                .Where(p => p.Id == pipelineId && p.UserId == parentId)
                .Include(p => p.Boards)
                    .ThenInclude(b => b.Deals)
                        .ThenInclude(d => d.Activities)
                            .ThenInclude(a => a.ActivityStatus)
                .AsNoTracking()
                .Include(p => p.Children)
                    .ThenInclude(p => p.Boards)
                        .ThenInclude(b => b.Deals)
                            .ThenInclude(d => d.Activities)
                                .ThenInclude(a => a.ActivityStatus)
                .AsNoTracking()
                .AsSplitQuery()
                .FirstOrDefaultAsync();

            // Returned both when the id does not exist and when it belongs to another parent
            // account.
            if (pipeline == null)
            {
                response.StatusCode = 404;
                response.Message = "No such pipeline found!";

                return response;
            }

            // Visibility is narrowed before the user's filter is applied, and the activity counts
            // use the result of both.
            var dealsQuery = await ApplyDealVisibilityFilter(pipelineId, (Guid)parentId, userId, visibilityLevel);
            var baseDealsQuery = await ApplyDealFilterBy(dealsQuery, filter, userId, (Guid)parentId);
            var activityCounts = CalculateActivityCounts(pipeline, baseDealsQuery);
            PipelineDetailResponse? response_grid = null;

            IEnumerable<GetDealTableResponseDto>? response_table = null;
            switch (displayType)
            {
                case "grid":
                    // Grid mode gets no pagination and rebuilds its own deal query from the
                    // pipeline, parent and filter.
                    response_grid = await GetGridDeals(pipelineId: pipelineId, parentId: (Guid)parentId, activityType: activityType, filter: filter);
                    break;
                case "table":
                    // Counts the visible, filtered deals before paging, giving the total the
                    // pagination figures need.
                    totalRecords = baseDealsQuery
                        .Count();
                    response_table = await GetTableDeals(
                        pipelineId: pipelineId,
                        parentId: (Guid)parentId,
                        activityType: activityType,
                        paginationFilter: validPaginationFilter,
                        filter: filter,
                        order: order,
                        sortBy: sortBy,
                        searchTerm: "",
                        searchValue: "");
                    break;
            }

            response.StatusCode = 200;
            response.Message = "Pipeline fetched successfully!";

            // Only direct children are listed, each with just its id and name.
            var pipelineList = new List<PipelineList>();

            foreach (var item in pipeline.Children)
            {
                var pipelineItem = new PipelineList
                {
                    Id = item.Id,
                    Title = item.Name,
                };
                pipelineList.Add(pipelineItem);
            }

            // get the columns
            var columns = await _context.DealDisplayFields
                .Where(x => x.UserId == parentId)
                .OrderBy(x => x.Index)
                .Select(x => (object)new
                {
                    x.IsCustomField,
                    x.Id,
                    x.Name,
                    x.IsDisplayed,
                    x.Index
                })
                .ToListAsync();

            response.Data = new PiplelineDisplayTypeResponse
            {
                Id = pipeline.Id,
                Name = pipeline.Name,
                HasChildren = pipeline.Children.Count > 0,
                Children = pipelineList,
                Columns = columns,
                ResponseGrid = response_grid,
                ResponseTable = response_table,
                ActivitiesCounts = activityCounts,
                PaginationData = new PaginationData
                {
                    HasNext = validPaginationFilter.PageNumber * validPaginationFilter.PageSize < totalRecords,
                    HasPrevious = validPaginationFilter.PageNumber > 1,
                    CurrentPage = validPaginationFilter.PageNumber,
                    TotalCount = (int)totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / validPaginationFilter.PageSize)
                }
            };

            return response;
        }
        catch (Exception e)
        {
            response.StatusCode = 500;
            // The inner exception's message is preferred, because it usually holds the database
            // error behind a wrapped EF exception.
            response.Message = e.InnerException?.Message ?? e.Message;

            return response;
        }
    }
}
