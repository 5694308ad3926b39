/*
 * Loads every activity linked to one deal and converts its stored dates and times into the
 * caller's timezone. It then formats them using the date, time and currency settings read from the
 * JWT and projects each activity into an anonymous object. Name search, optional sorting and page
 * slicing all run in memory on that projected list. The outcome is wrapped in a ResponseType: 404
 * when nothing is left after the search, 500 when any exception is caught, and 200 with pagination
 * metadata otherwise.
 */
using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    /// <summary>
    /// Repository over the activity tables; it uses the token service for per-user display settings
    /// and the timezone helper for every date conversion.
    /// </summary>
    public class DealActivityRepo : IDealActivityRepo
    {
        private readonly DatabaseContext context;
        private readonly IJwtToken jwt;
        private readonly ITimezoneHelper _timezoneHelper;

        public DealActivityRepo(DatabaseContext _context, IJwtToken _jwt,ITimezoneHelper _timezoneHelper)
        {
            context = _context;
            jwt = _jwt;
            this._timezoneHelper = _timezoneHelper;
        }

        /// <summary>
        /// Search is a case-insensitive substring match on Name. An order of exactly "asc" (any
        /// case) sorts ascending, and any other non-empty value except "none" sorts descending.
        /// sortBy picks the key, and an unknown sortBy keeps the default name order.
        /// </summary>
        public async Task<ResponseType> GetActivities(Guid dealId, PaginationFilter paginationFilter, string search,string order, string sortBy)
        {
            try
            {
                // Rebuilds the filter from the incoming page number and size; these rebuilt values
                // drive both the slice and the metadata.
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                // These four user settings come from token claims and are reused below as the
                // timezone id and as format strings.
                string userTimezone = jwt.ExtractTimezone();
                string userDateFormat = jwt.ExtractDateFormat();
                string userTimeFormat = jwt.ExtractTimeFormat();
                string userCurrency = jwt.ExtractCurrency();

                // Pulls all of the deal's activities with their deal and board, owner, assigned
                // users, teams, status, type and tasks in one query. AsNoTracking means the
                // in-place time conversions below are not tracked as changes by this context.
                List<Activity> activities = await context.Activities.AsNoTracking().Include(a => a.Deal).ThenInclude(a => a.Board).Include(a=>a.User).AsNoTracking().Include(a => a.ActivityUsers).ThenInclude(a => a.User).Include(a => a.ActivityTeams).ThenInclude(a => a.Team).ThenInclude(a => a.UserTeams).Include(x=>x.ActivityStatus).AsNoTracking().Include(x=>x.ActivityType).AsNoTracking().Include(a=>a.ActivityTasks).AsNoTracking().Where(x => x.DealId == dealId).ToListAsync();


                // Convert specific date fields to user's local timezone
                activities.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                // The TimeOnly value is printed, parsed back as a DateTime on today's date,
                // converted, and cut back to a time, so any date shift from the conversion is
                // dropped. Both ToString and Parse use the current culture.
                activities.Where(x=>x.StartTime.HasValue).ToList().ForEach(x =>
                {
                    x.StartTime = TimeOnly.FromDateTime(
                        _timezoneHelper.ConvertToLocalTime(
                            DateTime.Parse(x.StartTime.ToString()),
                            userTimezone
                        )
                    );
                });
                
                activities.Where(x=>x.EndTime.HasValue).ToList().ForEach(x =>
                {
                    x.EndTime = TimeOnly.FromDateTime(
                        _timezoneHelper.ConvertToLocalTime(
                            DateTime.Parse(x.EndTime.ToString()),
                            userTimezone
                        )
                    );
                });

                // RepeatUntil is already a DateTime, so it is converted directly without the
                // string round trip.
                activities.Where(x=>x.RepeatUntil.HasValue).ToList().ForEach(x =>
                {
                    x.RepeatUntil = _timezoneHelper.ConvertToLocalTime(x.RepeatUntil!.Value,userTimezone);
                });
                
                activities.Where(x=>x.ReminderTime.HasValue).ToList().ForEach(x =>
                {
                    x.ReminderTime = TimeOnly.FromDateTime(
                        _timezoneHelper.ConvertToLocalTime(
                            DateTime.Parse(x.ReminderTime.ToString()),
                            userTimezone
                        )
                    );
                });

                // Date is not nullable, so it is converted for every activity.
                activities.ForEach(x =>
                {
                    x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                });

                // The activity's own Date is exposed as ClosingDate. The deal's ClosingDate is
                // converted separately inside Deal. Amount prefixes the first character of the
                // currency claim, so an empty claim throws here and ends in the 500 response.
                // Activities without a status get a placeholder status with an empty Guid. The
                // OrderBy on Name is the default order when no valid sort applies.
                var jsonObject = activities.Select(x => new
                {
                    Id = x.Id,
                    UserName = x.User != null ? x.User.Name : "",
                    Name = x.Name,
                    StartTime = x.StartTime?.ToString(userTimeFormat) ?? "",
                    EndTime = x.EndTime?.ToString(userTimeFormat) ?? "",
                    ExpectedOutcome = x.ExpectedOutcome,
                    ActualOutcome = x.ActualOutcome,
                    Priority = x.Priority.ToString(),
                    ActivityType = new { Id = x.ActivityType.Id, Name = x.ActivityType.Name },
                    Deal = x.Deal != null ? new { PipelineId = x.Deal.Board.PipelineId, DealId = x.Deal.Id, Name = x.Deal.Name, ClosingDate = _timezoneHelper.ConvertToLocalTime(x.Deal.ClosingDate, userTimezone).ToString(userDateFormat), Amount = $"{userCurrency[0]} {x.Deal.Amount?.ToString("N2")}", BoardName = x.Deal.Board.Name } : null,
                    AssignedTo = x.ActivityUsers?.Select(au => new { Id = au.UserId, Name = au.User.Name }),
                    ActivityAssignedTeams = x.ActivityTeams?.Select(at => new { Id = at.TeamId, Name = at.Team.Name }),
                    Status = x.ActivityStatus != null ? new {Id = x.ActivityStatus.Id, Name = x.ActivityStatus.Name, Color = x.ActivityStatus.Color}: new { Id = Guid.Empty, Name = "Without Status", Color = "#949CAF" },
                    Tasks = x.ActivityTasks.Select(a => new {Id = a.Id, Name = a.Name, IsChecked = a.IsChecked}).ToList(),
                    Description = x.Description,
                    ClosingDate = x.Date.ToString(userDateFormat),
                    CreatedAt = x.CreatedAt,
                    UpdatedAt = x.UpdatedAt,
                    FormattedCreatedAt = x.FormattedCreatedAt,
                    FormattedUpdatedAt = x.FormattedUpdatedAt,
                    RepeatType = x.RepeatType?.ToString(),
                    RepeatUntil = x.RepeatUntil?.ToString(userDateFormat),
                    ReminderType = x.ReminderType is null ? x.ReminderType : x.ReminderType,
                    ReminderTime = x.ReminderTime?.ToString(userTimeFormat)
                }).OrderBy(a => a.Name).ToList();

                // Both sides are lowered before Contains, so for example "Call" matches "follow-up
                // call".
                if (!string.IsNullOrEmpty(search))
                {
                    var searchName = search.ToLower();
                    jsonObject = jsonObject.Where(t => t.Name.ToLower().Contains(searchName)).ToList(); ;
                }

                // This check runs before paging, so it only fires when the deal has no activities
                // or none match the search. A page number past the end still returns 200 with
                // empty Data.
                if (!jsonObject.Any())
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "No activities found.",
                    };
                }
                // Each case re-sorts the whole filtered list. The date and time cases compare the
                // already formatted strings.
                if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
                {
                    switch (sortBy?.ToLower())
                    {
                        case "username":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.UserName).ToList() : jsonObject.OrderByDescending(a => a.UserName).ToList();
                            break;
                        case "type":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.ActivityType.Name).ToList() : jsonObject.OrderByDescending(a => a.ActivityType.Name).ToList();
                            break;
                        case "assignedto":
                            // The key is the first assigned user in load order. Activities with no
                            // assignee get a null key, which OrderBy places first.
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.AssignedTo?.FirstOrDefault()?.Name).ToList() : jsonObject.OrderByDescending(a => a.AssignedTo?.FirstOrDefault()?.Name).ToList();
                            break;
                        case "name":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.Name).ToList() : jsonObject.OrderByDescending(a => a.Name).ToList();
                            break;
                        case "date":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.ClosingDate).ToList() : jsonObject.OrderByDescending(a => a.ClosingDate).ToList();
                            break;
                        case "time":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.StartTime).ToList() : jsonObject.OrderByDescending(a => a.StartTime).ToList();
                            break;
                        case "status":
                            jsonObject = order.ToLower() == "asc"? jsonObject.OrderBy(a => a.Status.Name).ToList() : jsonObject.OrderByDescending(a => a.Status.Name).ToList();
                            break;
                        default:
                            break;
                    }
                }

                // Skip and Take stay deferred over the sorted list; for example, page 2 with size
                // 10 skips 10 items and takes 10.
                var data = jsonObject.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize);
                // totalRecords counts the list after the search, not every activity of the deal.
                int totalRecords = jsonObject.Count;

                // With 25 records and a page size of 10, TotalPages is 3. On page 2, HasNextPage
                // is true because 20 < 25, while on page 3 it is false because 30 is not < 25.
                var pagination = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    PageNumber = filter.PageNumber,
                    PageSize = filter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    Data = data
                };

                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Activities fetched successfully.",
                    Data = pagination
                };
            }
            catch (Exception ex)
            {
                // Any failure in loading, conversion or formatting lands here. The inner
                // exception's message is preferred, falling back to the outer message.
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = ex?.InnerException?.Message ?? ex?.Message
                };
            }
        }
    }
}
