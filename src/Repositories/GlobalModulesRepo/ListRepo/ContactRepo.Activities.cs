/*
 * Fetches the activities linked to a contact, either directly or through any deal the contact is
 * attached to, and renders them in the caller's own timezone, date, time and currency formats
 * taken from the JWT. Every matching row is loaded into memory first. The rows are then converted
 * to local time and projected into anonymous display objects. Name search, sorting and paging all
 * happen in memory on that list. The result is a ResponseType carrying 200 with a paging envelope,
 * 404 when the contact has no activities at all, or 500 with an exception message.
 */
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Services;
using syreren.Utils;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        /// <summary>
        /// search is matched case-insensitively against activity names, and sortBy 2 means
        /// descending by name.
        /// </summary>
        public async Task<ResponseType> GetActivitiesById(Guid contactId, PaginationFilter paginationFilter, string? search, int? sortBy)
        {
            var response = new ResponseType();
            try
            {
                // Paging below reads only this new filter, built from the caller's page number and
                // size.
                var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                var userTimezone = _jwt.ExtractTimezone();
                var userDateFormat = _jwt.ExtractDateFormat();
                var userTimeFormat = _jwt.ExtractTimeFormat();
                var userCurrency = _jwt.ExtractCurrency();

                // An activity matches if its own ContactId is the contact or its deal has a
                // contact-deal row for the contact. No paging happens in the database, so the full
                // matching set is materialised and ordered by name here.
                var query = await _context.Activities
                    .AsNoTracking() // Disable tracking for read-only operations
                    .Include(a => a.Deal)
                        .ThenInclude(a => a.Board)
                    .Include(a => a.User)
                    .Include(a => a.ActivityUsers)
                        .ThenInclude(a => a.User)
                    .Include(a => a.ActivityTeams)
                        .ThenInclude(a => a.Team)
                            .ThenInclude(a => a.UserTeams)
                    .Include(x => x.ActivityStatus)
                    .Include(x => x.ActivityType)
                    .Include(a => a.ActivityTasks)
                    .Where(x => x.Deal.ContactDeals.Any(cd => cd.ContactId == contactId) || x.ContactId == contactId)
                    .OrderBy(x => x.Name)
                    .ToListAsync();

                var activities = query;

                // This extension call runs before the explicit per-field conversions below, which
                // handle the time-of-day, repeat, reminder and Date fields.
                activities.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                activities.Where(x => x.StartTime != null).ToList().ForEach(x =>
                {
                    // Each TimeOnly is turned into a string and parsed back. That yields a
                    // DateTime on the current date, so the offset applied is the one in effect
                    // today. Only the converted time of day is kept.
                    x.StartTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.StartTime.ToString()), userTimezone));
                });
                activities.Where(x => x.EndTime != null).ToList().ForEach(x =>
                {
                    x.EndTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.EndTime.ToString()), userTimezone));
                });
                activities.Where(x => x.RepeatUntil != null).ToList().ForEach(x =>
                {
                    // RepeatUntil is already a DateTime, so it is converted directly without the
                    // string round trip.
                    x.RepeatUntil = _timezoneHelper.ConvertToLocalTime(x.RepeatUntil.Value, userTimezone);
                });
                activities.Where(x => x.ReminderTime != null).ToList().ForEach(x =>
                {
                    x.ReminderTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToLocalTime(DateTime.Parse(x.ReminderTime.ToString()), userTimezone));
                });
                activities.ForEach(x =>
                {
                    // Date is not nullable here, so every activity is converted.
                    x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                });

                // Each activity becomes a display object. A missing deal gives RelatedTo null, and
                // a missing status becomes a grey "Without Status" entry with an empty Guid.
                // Amount is prefixed with the first element of the user's currency value, so
                // 1234.5 is shown with two decimals after that prefix.
                var list = activities.Select(a => new
                {
                    Id = a.Id,
                    AssignedTo = a.User.Name,
                    Name = a.Name,
                    StartTime = a.StartTime == null ? "" : a.StartTime.Value.ToString(userTimeFormat),
                    EndTime = a.EndTime == null ? "" : a.EndTime.Value.ToString(userTimeFormat),
                    ExpectedOutcome = a.ExpectedOutcome,
                    ActualOutcome = a.ActualOutcome,
                    Description = a.Description,
                    ActivityType = new ActivityTypeDto
                    {
                        Id = a.ActivityType.Id,
                        Name = a.ActivityType.Name
                    },
                    RelatedTo = a.Deal == null ? null : new RelatedToDto
                    {
                        PipelineId = a.Deal.Board.PipelineId,
                        DealId = a.Deal.Id,
                        DealName = a.Deal.Name,
                        ClosingDate = _timezoneHelper.ConvertToLocalTime(a.Deal.ClosingDate, userTimezone).ToString(userDateFormat),
                        Amount = a.Deal.Amount != null ? $"{userCurrency[0]} " + a.Deal.Amount.Value.ToString("N2") : "",
                        Stage = a.Deal.Board.Name
                    },
                    AssignedTeams = a.ActivityTeams.Select(at => new ActivityUserTeamDto { Id = at.Team.Id, Name = at.Team.Name }).ToList(),
                    Priority = $"{a.Priority}",
                    Date = a.Date.ToString(userDateFormat),
                    Notes = a.Description,
                    CreatedAt = _timezoneHelper.ConvertToLocalTime(a.CreatedAt, userTimezone).ToString($"{userDateFormat} - {userTimeFormat}"),
                    UpdatedAt = _timezoneHelper.ConvertToLocalTime(a.UpdatedAt, userTimezone).ToString($"{userDateFormat} - {userTimeFormat}"),
                    AssignedUsers = a.ActivityUsers.Select(au => new ActivityUserTeamDto { Id = au.UserId, Name = au.User.Name }).ToList(),
                    Status = a.ActivityStatus == null ? new StatusDto { Id = Guid.Empty, Name = "Without Status", Color = "#949CAF", Type = "None" } : new StatusDto { Id = a.ActivityStatus.Id, Name = a.ActivityStatus.Name, Color = a.ActivityStatus.Color, Type = a.ActivityStatus.StatusType.ToString() },
                    Tasks = a.ActivityTasks.Select(x => new TaskDto { Id = x.Id, Name = x.Name, IsChecked = x.IsChecked }).ToList(),
                    RepeatType = a.RepeatType.HasValue ? a.RepeatType.ToString() : null,
                    RepeatUntil = a.RepeatUntil.HasValue ? a.RepeatUntil.Value.ToString(userDateFormat) : null,
                    ReminderType = a.ReminderType == null ? null : a.ReminderType,
                    ReminderTime = a.ReminderTime.HasValue ? a.ReminderTime.Value.ToString(userTimeFormat) : null,
                })
                .ToList();

                // Emptiness is checked before the search filter. A search that matches nothing
                // therefore returns 200 with an empty page, not 404.
                if (!list.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Activities not found.";
                    return response;
                }

                if (!string.IsNullOrEmpty(search))
                {
                    // Both sides are lower-cased, so "Call" matches "follow-up call".
                    search = search.ToLower();
                    list = list.Where(t => t.Name.ToLower().Contains(search)).ToList();
                }
                // A sortBy of 2 sorts descending, and any other value sorts ascending. A null
                // sortBy keeps the name order from the query.
                if (sortBy.HasValue)
                {
                    switch (sortBy.GetValueOrDefault())
                    {
                        case 2:
                            list = list.OrderByDescending(t => t.Name).ToList();
                            break;
                        default:
                            list = list.OrderBy(t => t.Name).ToList();
                            break;
                    }
                }
                // Page 3 with size 10 skips 20 items and takes the next 10. This sequence stays
                // deferred until the response is serialised.
                var pagedData = list
                .Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
                // The total counts the records after the search but before paging.
                var totalRecords = list.Count;

                response.StatusCode = 200;
                response.Message = "Activities fetched successfully!";
                // With page 2, size 10 and 25 records, HasNextPage is true because 20 < 25, and
                // TotalPages is Ceiling(2.5) = 3.
                response.Data = new
                {
                    HasNextPage = validFilter.PageNumber * validFilter.PageSize < totalRecords,
                    HasPreviousPage = validFilter.PageNumber > 1,
                    validFilter.PageNumber,
                    validFilter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling(totalRecords / (double)validFilter.PageSize),
                    Data = pagedData
                };
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // Only one level of inner exception is unwrapped for the message.
                response.Message = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }
    }
}
