/*
 * Builds one page of activity rows for a table view, limited to what the signed-in user may see.
 * FetchAll reads the user's timezone, date format, time format and currency from the claims. It
 * picks a base query from the user's parent id and visibility level, then narrows it with filters
 * and a search term. Each activity is projected into a display shape with local-time strings.
 * Sorting and paging then run in memory on that loaded list, and the page and its counts are
 * wrapped in an ActivityDisplayTypeResponse.
 */
using AutoMapper;
using Azure.Core;
using syreren.Models;
using syreren.DTO;
using Microsoft.AspNetCore.Mvc.ViewFeatures.Infrastructure;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Tokens;
using syreren.DTO.Pagination;
using System.Globalization;
using syreren.Utils.Helper.TimezoneHelpers;
using Microsoft.Extensions.Logging;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using Microsoft.IdentityModel.Protocols.OpenIdConnect;
using syreren.Utils.Enums.RoleEnums;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo : IActivitiesRepo
    {
        /// <summary>
        /// The acting user is read from the claims, not from the userId argument. search, filterBy,
        /// sortBy and order may be null, and sortBy only matters when order is set to something
        /// other than "none".
        /// </summary>
        public async Task<ActivityDisplayTypeResponse> FetchAll(PaginationFilter paginationFilter, Guid userId, string? search, ActivityFilter? filterBy, string? sortBy, string? order)
        {
            {
                try
                {
                    // These preferences shape every formatted value below. The createdat sort
                    // later parses strings back with the same date and time formats, so the two
                    // must stay in step.
                    string userTimezone = claimsHelper.ExtractTimezone();
                    string userDateFormat = claimsHelper.ExtractDateFormat();
                    string userTimeFormat = claimsHelper.ExtractTimeFormat();
                    string userCurrency = claimsHelper.ExtractCurrency();
                    Guid UserId = claimsHelper.ExtractUserId();
                    Guid parentId = await new ExtractParentId(context).GetParentIdAsync(UserId);
                    var visibility = await new GetVisibilityLevel(context).GetVisibilityAsync(UserId, "Activities");
                    IQueryable<Activity> activities;
                    // A user who is their own parent, or whose visibility for "Activities" is All,
                    // gets every activity under the parent id. Everyone else goes through the
                    // team-or-self query with their visibility level.
                    if (parentId == UserId || visibility == VisibilityLevel.All)
                    {
                        activities = GetAllActivities(parentId);
                    }
                    else
                    {
                        activities = await GetActivitiesForTeamsOrSelf(parentId, UserId, visibility);
                    }

                    // Filters are applied before search while the query is still an IQueryable, so
                    // both narrow the rows before anything is loaded.
                    activities = ApplyFilters(activities, filterBy);
                    activities = ApplySearch(activities, search);

                    // ToListAsync loads the whole filtered set, and everything after this works on
                    // the in-memory list. Times become strings in the user's zone, so later sorts
                    // compare these strings unless they parse them back. An activity with no
                    // status gets a placeholder with Guid.Empty, "Without Status" and a grey
                    // colour. The deal amount is prefixed with only the first character of the
                    // currency claim and formatted with N2, so 1234.5 becomes something like "$
                    // 1,234.50", depending on the current culture.
                    var Activities = await activities.Select(a => new
                    {
                        Id = a.Id,
                        UserName = a.User.Name,
                        Name = a.Name,
                        StartTime = a.StartTime != null ? TimeOnly.FromDateTime(timeZoneConvertor.ConvertToLocalTime(DateTime.Parse(a.StartTime.ToString()), userTimezone)).ToString(userTimeFormat) : "",
                        EndTime = a.EndTime != null ? TimeOnly.FromDateTime(timeZoneConvertor.ConvertToLocalTime(DateTime.Parse(a.EndTime.ToString()), userTimezone)).ToString(userTimeFormat) : "",
                        Outcome = a.ExpectedOutcome,
                        ActualOutcome = a.ActualOutcome,
                        Description = a.Description,
                        ActivityType = new ActivityTypeDto { Id = a.ActivityType.Id, Name = a.ActivityType.Name },
                        RelatedTo = a.Deal != null ? new RelatedToDto
                        {
                            PipelineId = a.Deal.Board.PipelineId,
                            DealId = a.Deal.Id,
                            DealName = a.Deal.Name,
                            ClosingDate = timeZoneConvertor.ConvertToLocalTime(a.Deal.ClosingDate, userTimezone).ToString(userDateFormat),
                            Amount = a.Deal.Amount != null ? string.Format("{0} {1}", userCurrency[0], a.Deal.Amount.Value.ToString("N2")) : "",
                            Stage = a.Deal.Board.Name
                        } : null,
                        Teams = a.ActivityTeams.Select(at => new ActivityUserTeamDto { Id = at.Team.Id, Name = at.Team.Name }).ToList(),
                        Priority = a.Priority.ToString(),
                        ClosingDate = timeZoneConvertor.ConvertToLocalTime(a.Date, userTimezone).ToString(userDateFormat),
                        ActivityDescription = a.Description,
                        CreatedAt = timeZoneConvertor.ConvertToLocalTime(a.CreatedAt, userTimezone).ToString(userDateFormat + " - " + userTimeFormat),
                        UpdatedAt = timeZoneConvertor.ConvertToLocalTime(a.UpdatedAt, userTimezone).ToString(userDateFormat + " - " + userTimeFormat),
                        AssignedTo = a.ActivityUsers.Select(au => new ActivityUserTeamDto { Id = au.UserId, Name = au.User.Name }).ToList(),
                        Status = a.ActivityStatus != null ? new StatusDto { Id = a.ActivityStatus.Id, Name = a.ActivityStatus.Name, Color = a.ActivityStatus.Color, Type = a.ActivityStatus.StatusType.ToString() } :
                        new StatusDto { Id = Guid.Empty, Name = "Without Status", Color = "#949CAF", Type = "None" },
                        Tasks = a.ActivityTasks.Select(x => new TaskDto { Id = x.Id, Name = x.Name, IsChecked = x.IsChecked }).ToList(),
                        RepeatType = a.RepeatType != null ? a.RepeatType.ToString() : null,
                        RepeatUntil = a.RepeatUntil != null ? timeZoneConvertor.ConvertToLocalTime(a.RepeatUntil.Value, userTimezone).ToString(userDateFormat) : null,
                        ReminderType = a.ReminderType != null ? a.ReminderType : null,
                        ReminderTime = a.ReminderTime != null ? TimeOnly.FromDateTime(timeZoneConvertor.ConvertToLocalTime(DateTime.Parse(a.ReminderTime.ToString()), userTimezone)).ToString(userTimeFormat) : null,
                    }).ToListAsync();

                    // With no order, or with order "none", the list keeps the order the query
                    // returned. Any order value other than "asc" (compared ignoring case) sorts
                    // descending.
                    if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", System.StringComparison.OrdinalIgnoreCase))
                    {
                        bool asc = order.ToLower() == "asc";
                        // A null or unrecognised sortBy matches no case and leaves the list
                        // unsorted.
                        switch (sortBy?.ToLower())
                        {
                            case "name":
                                Activities = asc ? Activities.OrderBy(x => x.Name).ToList() : Activities.OrderByDescending(x => x.Name).ToList();
                                break;
                            case "activitytype":
                                Activities = asc ? Activities.OrderBy(x => x.ActivityType?.Name).ToList() : Activities.OrderByDescending(x => x.ActivityType?.Name).ToList();
                                break;
                            case "assignedto":
                                Activities = asc ? Activities.OrderBy(x => x.UserName).ToList() : Activities.OrderByDescending(x => x.UserName).ToList();
                                break;
                            case "createdat":
                                // CreatedAt holds a formatted string, so it is parsed back with
                                // the same combined "date - time" format and the invariant
                                // culture, which sorts by the actual date and time.
                                Activities = asc ? Activities.OrderBy(x => DateTime.ParseExact(x.CreatedAt, userDateFormat + " - " + userTimeFormat, CultureInfo.InvariantCulture)).ToList() : Activities.OrderByDescending(x => DateTime.ParseExact(x.CreatedAt, userDateFormat + " - " + userTimeFormat, CultureInfo.InvariantCulture)).ToList();
                                break;
                            case "startendtime":
                                // Start and end times are compared as their formatted strings, and
                                // EndTime breaks ties between equal start times.
                                Activities = asc ? Activities.OrderBy(x => x.StartTime).ThenBy(x => x.EndTime).ToList() : Activities.OrderByDescending(x => x.StartTime).ThenByDescending(x => x.EndTime).ToList();
                                break;
                            case "status":
                                Activities = asc ? Activities.OrderBy(x => x.Status?.Name).ToList() : Activities.OrderByDescending(x => x.Status?.Name).ToList();
                                break;
                            case "priority":
                                // Priority was turned into a string in the projection, so this
                                // orders by its text, not by any underlying numeric value.
                                Activities = asc ? Activities.OrderBy(x => x.Priority).ToList() : Activities.OrderByDescending(x => x.Priority).ToList();
                                break;
                        }
                    }

                    PaginationFilter validPagination = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

                    // Pages are 1-based: page 2 with size 10 skips 10 rows and takes the next 10.
                    var pagedActivities = Activities.Skip((validPagination.PageNumber - 1) * validPagination.PageSize).Take(validPagination.PageSize).ToList();

                    // The total is counted on the full sorted list, not on the page, so the
                    // metadata covers every matching activity.
                    var totalRecords = Activities.Count();

                    // With 25 records, page 2 and size 10: HasNext is 2 × 10 = 20 < 25, so true;
                    // HasPrevious is true; TotalPages is ceil(2.5) = 3.
                    var pagedReponse = new ActivityTableResponse
                    {
                        HasNext = validPagination.PageNumber * validPagination.PageSize < totalRecords,
                        HasPrevious = validPagination.PageNumber > 1,
                        CurrentPage = validPagination.PageNumber,
                        PageSize = validPagination.PageSize,
                        TotalCount = totalRecords,
                        TotalPages = (int)Math.Ceiling(totalRecords / (double)validPagination.PageSize),
                        Data = pagedActivities
                    };

                    var strResult = new ActivityDisplayTypeResponse
                    {
                        ResponseTable = pagedReponse
                    };
                    return strResult;
                }
                catch (Exception)
                {
                    // Any exception is rethrown unchanged, so callers see the original error and
                    // stack trace.
                    throw;
                }
            }
        }
    }
}
