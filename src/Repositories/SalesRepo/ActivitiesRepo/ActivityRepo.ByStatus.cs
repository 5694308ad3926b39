/*
 * Returns one page of activities in a single status, shaped for display in the caller's timezone
 * and formats. Currency, timezone, date and time formats and user id come from the token. The
 * user's parent id and visibility level then pick which activities they may see. Status, filter,
 * search and sort steps narrow and order that query, and a projection builds the display objects
 * before paging. Any exception becomes a 500 response carrying the exception's message.
 */
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.Extensions;
using Microsoft.EntityFrameworkCore;
using Serilog;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using syreren.Utils.Helper.TimezoneHelpers;
using Activity = syreren.Models.Activity;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo

{
    public partial class ActivityRepo : IActivitiesRepo
    {

        public async Task<DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>> GetActivities(
            PaginationFilter filter,
            string? search = null,
            ActivityFilter? filterBy = null,
            Guid statusId = new Guid(),
            int? sortBy = null
            )
        {
            var response = new DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>();

            try
            {
                var currency = this.jwt.ExtractCurrency();
                var userTimezone = this.jwt.ExtractTimezone();
                var userDateFormat = this.jwt.ExtractDateFormat();
                var userTimeFormat = this.jwt.ExtractTimeFormat();

                // An empty status id becomes null, so the default call asks for activities that
                // have no status at all.
                Guid? activityStatusId = statusId != Guid.Empty ? statusId : null;

                var userId = this.jwt.ExtractUserId();
                var userIdParsed = userId;             

                var extractParentId = new ExtractParentId(context);
                var parentId = await extractParentId.GetParentIdAsync(userIdParsed);

                var getUserVisibility = new GetVisibilityLevel(this.context);
                var userVisibility = await getUserVisibility.GetVisibilityAsync(userIdParsed, "Activities");

                IQueryable<Activity> activities;

                // A user who is their own parent, or who has All visibility, sees every activity
                // under the parent. Anyone else goes through the team-or-self scoping, which
                // depends on their visibility level.
                if (parentId == userIdParsed || userVisibility == Utils.Enums.RoleEnums.VisibilityLevel.All)
                {
                    activities = this.GetAllActivities(parentId);
                }
                else
                {
                    activities = await this.GetActivitiesForTeamsOrSelf(parentId, userIdParsed, userVisibility);
                }

                // This exact-match status filter runs before the other narrowing steps, so
                // filters, search and sort only ever see activities in the requested status.
                activities = activities.Where(a => a.ActivityStatusId == activityStatusId);
                activities = this.ApplyStatusFilter(activities, statusId);

                activities = this.ApplyFilters(activities, filterBy);

                activities = this.ApplySearch(activities, search);

                activities = this.ApplySorting(activities, sortBy);



                // Each step so far only adds to the query. Data is loaded when the page is fetched
                // below.
                var res = activities
                .Select(a => new ActivitiesStatusDto
                {
                    Id = a.Id,
                    UserName = a.User.Name,
                    Name = a.Name,
                    StartTime = a.StartTime != null ? TimeOnly.FromDateTime(this.timezoneHelper.ConvertToLocalTime(DateTime.Parse(a.StartTime.ToString()), userTimezone)).ToString(userTimeFormat) : "",
                    EndTime = a.EndTime != null ? TimeOnly.FromDateTime(this.timezoneHelper.ConvertToLocalTime(DateTime.Parse(a.EndTime.ToString()), userTimezone)).ToString(userTimeFormat) : "",
                    Outcome = a.ExpectedOutcome,
                    ActualOutcome = a.ActualOutcome,
                    Description = a.Description,
                    ActivityType = new ActivityTypeDto
                    {
                        Id = a.ActivityType.Id,
                        Name = a.ActivityType.Name
                    },
                    Priority = a.Priority.ToString(),
                    ClosingDate = this.timezoneHelper.ConvertToLocalTime(a.Date, userTimezone).ToString(userDateFormat),
                    CreatedAt = this.timezoneHelper.ConvertToLocalTime(a.CreatedAt, userTimezone).ToString(userDateFormat + " - " + userTimeFormat),
                    UpdatedAt = this.timezoneHelper.ConvertToLocalTime(a.UpdatedAt, userTimezone).ToString(userDateFormat + " - " + userTimeFormat),
                    Status = a.ActivityStatus != null ? new StatusDto
                    {
                        Id = a.ActivityStatus.Id,
                        Name = a.ActivityStatus.Name,
                        Color = a.ActivityStatus.Color,
                        Type = a.ActivityStatus.StatusType.ToString()
                    } : new StatusDto
                    {
                        Id = new Guid(),
                        Name = "Without Status",
                        Color = "#949CAF",
                        Type = "None"
                    }

                });

                // The page's rows, total count and pagination details are copied into a new result
                // for the response.
                var paginatedResult = await res.ToPageAsync(filter.PageSize, filter.PageNumber);

                response.StatusCode = 200;
                response.Message = "Activities found!";
                response.Data = new PaginatedResult<ActivitiesStatusDto>() { Data = paginatedResult.Data, Count = paginatedResult.Count, Pagination = paginatedResult.Pagination };

            }
            catch (Exception ex)
            {
                // On failure Data is left unset, so callers must check the status code before
                // reading it.
                response.StatusCode = 500;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
