/*
 * Serves two read queries for the partial ActivityRepo. The first builds an Entity Framework query
 * of activities limited by the caller's role visibility. It narrows that query by status,
 * priority, search text and today's Eastern-time day, then sorts it, projects it to DTOs and pages
 * it, with a separate total count. The second loads every activity type and maps it to display
 * objects.
 */
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using System.IdentityModel.Tokens.Jwt;
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Extensions;
using syreren.Utils.ResponseTypes;
using static syreren.Utils.Enums.RoleEnums;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo : IActivitiesRepo
    {

        /// <summary>
        /// The two date conditions combine: a row must have a TargetDate already before the current
        /// UTC time and also inside today's Eastern day, so only activities due earlier today are
        /// returned. Rows whose status is None or Done are always excluded.
        /// </summary>
        public async Task<DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>> GetAllActivitiesForStatusAsync(Guid statusId, ActivityFilter? filterBy, string? search, int? sortBy, PaginationFilter filter)
        {
            try
            {
                var userId = await GetUserIdAsync();
                var visibilityLevel = await CheckUserRoleForVisibilityAsync();

                // The visibility level from the role check is passed in here, so that check must
                // run before the base query is built.
                var query = await GetActivitiesQueryableAsync(visibilityLevel);

                // Get related entities
                query = query
                    .Include(a => a.ActivityType)
                    .Include(a => a.ActivityContact)
                        .ThenInclude(ac => ac.Contact)
                    .Include(a => a.ActivityStatus)
                    .Where(a => a.TargetDate < DateTime.UtcNow && (a.StatusId != StatusConst.None && a.StatusId != StatusConst.Done));

                // Apply filters
                query = filterBy switch
                {
                    ActivityFilter.Priority => query.Where(a => a.StatusId == statusId && a.ActivityStatus.Priority),
                    ActivityFilter.Standard => query.Where(a => a.StatusId == statusId && !a.ActivityStatus.Priority),
                    _ => query.Where(a => a.StatusId == statusId)
                };

                // Apply search
                if (!string.IsNullOrEmpty(search))
                {
                    // Only a null or empty search skips this block; a whitespace-only search is
                    // trimmed to an empty string and still applied.
                    var trimmedSearch = search.Trim();
                    query = query.Where(a => a.Title.Contains(trimmedSearch) ||
                        a.ActivityContact.Any(ac => ac.Contact.FirstName.Contains(trimmedSearch) ||
                            ac.Contact.LastName.Contains(trimmedSearch)) ||
                            a.CreatedBy.Contains(trimmedSearch));
                }

                // Get today's Eastern time range in UTC
                var easternZone = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
                // Example at 02:00 UTC while New York is on UTC-4: local time is 22:00 the
                // previous day, so todayEastern is that previous date, the day starts at 04:00 UTC
                // on it and ends one tick before 04:00 UTC the next day.
                var todayEastern = TimeZoneInfo.ConvertTimeFromUtc(DateTime.UtcNow, easternZone).Date;
                var startOfDayEasternUtc = TimeZoneInfo.ConvertTimeToUtc(todayEastern, easternZone);
                // Subtracting one tick gives the last instant of the day, so the inclusive upper
                // bound below never reaches the next midnight.
                var endOfDayEasternUtc = TimeZoneInfo.ConvertTimeToUtc(todayEastern.AddDays(1).AddTicks(-1), easternZone);

                // Apply "due today" filter in Eastern time
                query = query.Where(s => s.TargetDate != null
                                && s.TargetDate.Value >= startOfDayEasternUtc
                                && s.TargetDate.Value <= endOfDayEasternUtc);

                // Apply sorting
                query = sortBy switch
                {
                    1 => query.OrderBy(a => a.TargetDate),
                    2 => query.OrderByDescending(a => a.TargetDate),
                    _ => query.OrderBy(a => a.TargetDate)
                };

                // Apply pagination
                var activitiesQueryable = await Mapper.ProjectTo<ActivitiesStatusDto>(query).PaginateQuery(filter);
                

                // Map 
                var contactsResult = activitiesQueryable.Data.ToList();

                // Create paginated result
                var result = new PaginatedResult<ActivitiesStatusDto>(contactsResult, await query.CountAsync(), filter.PageNumber, filter.PageSize);

                // The total count comes from a second CountAsync over the whole filtered query, so
                // it counts every matching activity, not just the current page.
                return new DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>
                {
                    Data = result,
                    StatusCode = StatusCodes.Status200OK
                };
            }
            catch (Exception ex)
            {
                // Log the error
                Logger.Error(ex, $"Error occurred while getting activities for status ID: {statusId}");
                // After logging, the error is rethrown as a general Exception with the original as
                // InnerException, so callers get an exception rather than an error response.
                throw new Exception($"Failed to get activities for status ID: {statusId}", ex);
            }
        }


        public async Task<ActivityDisplayTypeResponse> GetAllActivityDisplayTypeAsync()
        {
            var activityTypesQueryable = DbContext.ActivityTypes
                .AsQueryable();

            if (activityTypesQueryable != null)
            {
                var activityTypes = await activityTypesQueryable.ToListAsync();
                // Every activity type is loaded with no paging or filter; an empty table still
                // returns status 200 with an empty list.
                return new ActivityDisplayTypeResponse
                {
                    Data = Mapper.Map<List<ActivityTypeDis>>(activityTypes),
                    Message = "Activities retrieved successfully",
                    StatusCode = StatusCodes.Status200OK
                };
            }

            return new ActivityDisplayTypeResponse
            {
                Data = new List<ActivityTypeDis>(),
                Message = "No activity display types exist",
                StatusCode = StatusCodes.Status404NotFound
            };
        }
    }
}
