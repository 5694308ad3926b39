/*
 * Serves the activity figures for module analytics: headline counts compared with a previous
 * period, a count of activities with no status, a ranking of users by how many activities they are
 * linked to, and a list of recent activities. Each public method turns the request filter into a
 * local date window and passes it to a private worker. The window comes from a preset in
 * IAnalyticsSharedRepo or from a custom day range, and the custom range wins when both are given.
 * Each worker reads the caller's id and timezone from the JWT, looks up the parent account and the
 * visibility level, converts the window to UTC and picks one of three query scopes. Any exception
 * becomes a 500 ResponseType.
 */
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.DTO.Analytics.Module.Activity;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Activity = syreren.Models.Activity;
using RoleEnums = syreren.Utils.Enums.RoleEnums;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{    
    /// <summary>
    /// Holds no state between calls apart from its injected services, so every request re-reads the
    /// caller's identity from the token.
    /// </summary>
    public class ActivityAnalyticsRepo : IActivityAnalyticsRepo
    {
        /// <summary>
        /// Used directly for queries and also handed to the ExtractParentId and GetVisibilityLevel
        /// helpers, which are created per call.
        /// </summary>
        private readonly DatabaseContext _dbContext;
        /// <summary>
        /// Source of the caller's user id and timezone; every worker depends on it, so these
        /// methods only make sense inside an authenticated request.
        /// </summary>
        private readonly IJwtToken _jwtToken;
        /// <summary>
        /// Moves window bounds from the caller's timezone to UTC before querying, and moves
        /// activity dates back to local time after loading.
        /// </summary>
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// Supplies the preset date windows, the previous-period calculation and the progress
        /// percentage used in the comparison figures.
        /// </summary>
        private readonly IAnalyticsSharedRepo _analyticsSharedRepo;
       
        public ActivityAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo)
        {
            this._dbContext = _dbContext;
            this._jwtToken = _jwtToken;
            this._timezoneHelper = _timezoneHelper;
            this._analyticsSharedRepo = _analyticsSharedRepo;
        }
        
        /// <summary>
        /// Builds four figures: total, without a deal, overdue and completed. Each figure has
        /// current and previous values and a progress value from CalculateProgressPercentage. The
        /// two periods are counted by separate calls to CountDealsAndActivities with the same scope
        /// rules.
        /// </summary>
        public async Task<ResponseType> GetActivitiesCount(ModuleAnalyticsFilter dto)
        {
            try
            {
                // With neither FilterBy nor a full custom range, all four bounds stay at
                // DateTime.MinValue, so both periods cover only that single day and normally count
                // nothing.
                var filterStartDate = DateTime.MinValue;
                var filterEndDate = DateTime.MinValue;
                var previousStartDate = DateTime.MinValue;
                var previousEndDate = DateTime.MinValue;
                
                // A preset yields both the current window and the window it is compared against in
                // one call.
                if(dto.FilterBy != null)
                {
                    (filterStartDate, filterEndDate, previousStartDate, previousEndDate) =
                        _analyticsSharedRepo.GetFilteredDates(dto.FilterBy);
                }
                
                // Both StartDate and EndDate must be set; a lone StartDate or EndDate is ignored
                // and any preset window stays in force.
                if (dto.StartDate != null && dto.EndDate != null)
                {
                    // The start keeps the picked day at local midnight, so the start bound does
                    // not depend on the time of the request.
                    filterStartDate = new DateTime(
                        dto.StartDate.Value.Year,
                        dto.StartDate.Value.Month,
                        dto.StartDate.Value.Day,
                        0,
                        0,
                        0
                    );
                    // Pushes the end to the last tick of the chosen day, so an EndDate at any time
                    // on the 5th ends at 23:59:59.9999999 on the 5th and the whole day is
                    // included.
                    filterEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);

                    (previousStartDate, previousEndDate) =
                        _analyticsSharedRepo.GetPreviousPeriod(filterStartDate, filterEndDate);
                }
                
                // The previous period is counted after the current one, and each count repeats the
                // token, parent and visibility lookups.
                var currentDealsAndActivities = await CountDealsAndActivities(filterStartDate, filterEndDate);
                var previousDealsAndActivities = await CountDealsAndActivities(previousStartDate, previousEndDate);

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Data fetched successfully.",  
                    Data = new
                    {
                        totalActivites = new
                        {
                            current = currentDealsAndActivities.TotalActivities,
                            previous = previousDealsAndActivities.TotalActivities,
                            progress = _analyticsSharedRepo.CalculateProgressPercentage(currentDealsAndActivities.TotalActivities, previousDealsAndActivities.TotalActivities) 
                        },
                         activitesWithoutDeals = new
                        {
                            current = currentDealsAndActivities.ActivitiesWithoutDeals,
                            previous = previousDealsAndActivities.ActivitiesWithoutDeals,
                            progress = _analyticsSharedRepo.CalculateProgressPercentage(currentDealsAndActivities.ActivitiesWithoutDeals, previousDealsAndActivities.ActivitiesWithoutDeals) 
                        },
                        overdueActivites = new
                        {
                            current = currentDealsAndActivities.OverdueActivities,
                            previous = previousDealsAndActivities.OverdueActivities,
                            progress = _analyticsSharedRepo.CalculateProgressPercentage(currentDealsAndActivities.OverdueActivities, previousDealsAndActivities.OverdueActivities) 
                        },
                        completedActivities  = new
                        {
                            current = currentDealsAndActivities.CompletedActivities,
                            previous = previousDealsAndActivities.CompletedActivities,
                            progress = _analyticsSharedRepo.CalculateProgressPercentage(currentDealsAndActivities.CompletedActivities, previousDealsAndActivities.CompletedActivities) 
                        },
                    }
                };
            }
            catch (Exception ex)
            {
                // Reports the inner exception's message when there is one, since database errors
                // from EF Core usually carry the useful text there.
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
        
        /// <summary>
        /// Loads the activities in scope and counts them in memory. An activity is in scope if it
        /// was created or updated on any day of the window. Loading whole entities rather than
        /// counting in SQL is what lets the overdue figure use dates converted to the caller's
        /// timezone.
        /// </summary>
        private async Task<ActivityCountDto> CountDealsAndActivities(DateTime startDate, DateTime endDate)
        {
            string userTimezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            // The parent id marks the account whose activities the owner and All scopes cover;
            // when it equals the caller's id, the caller is that account.
            var parentId = await new Utils.Helper.ExtractParentId(_dbContext).GetParentIdAsync(authUserId);

            // The visibility level is read for the "Module Based Analytics" permission and decides
            // which of the three scopes below applies.
            var visibilityLevel = await new GetVisibilityLevel(_dbContext).GetVisibilityAsync(authUserId, "Module Based Analytics");

            // After conversion the queries compare only the .Date parts. For a caller east of UTC,
            // local midnight falls on the previous UTC day, so the window can take in one extra
            // UTC day at the start.
            startDate = _timezoneHelper.ConvertToUtc(startDate, userTimezone);
            endDate = _timezoneHelper.ConvertToUtc(endDate, userTimezone);
            
            var activities = new List<Activity>();


            // The owner, or anyone with All visibility, sees every activity stored under the
            // parent account, regardless of who is assigned.
            if (parentId == authUserId || visibilityLevel == RoleEnums.VisibilityLevel.All)
            {
                activities = await _dbContext.Activities
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.Deal)
                    .Where(a => 
                        a.UserId == parentId && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();
            }
            else if (visibilityLevel == RoleEnums.VisibilityLevel.Team)
            {
                // The caller's team ids are fetched first so the activity query can test team
                // links against an in-memory list.
                var userTeamIds = await _dbContext.UserTeams
                    .Where(ut => ut.UserId == authUserId)
                    .Select(ut => ut.TeamId)
                    .ToListAsync();

                // Team scope covers activities linked to any of the caller's teams, plus
                // activities the caller is assigned to directly.
                activities = await _dbContext.Activities
                    .Include(a => a.ActivityTeams)
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.Deal)
                    .Where(a =>
                        (a.ActivityTeams.Any(at => userTeamIds.Contains(at.TeamId))
                        || a.ActivityUsers.Any(au => au.UserId == authUserId))
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();
            }
            else
            {
                // Any other visibility level limits the scope to activities the caller is assigned
                // to through ActivityUsers.
                activities = await _dbContext.Activities
                    .Include(a => a.ActivityUsers)
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.Deal)
                    .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId)
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();
            }
            
            // Converts each loaded activity's Date into the caller's timezone so the overdue test
            // below judges days as the caller sees them.
            activities.ForEach(a =>
            {
                a.Date = _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone);
            });
            
            // With nothing loaded, every figure is reported as zero.
            if (!activities.Any())
            {
                return new ActivityCountDto
                {
                    TotalActivities = 0,
                    ActivitiesWithoutDeals = 0,
                    OverdueActivities = 0,
                    CompletedActivities = 0
                };
            }

            // Overdue means the local activity date is before DateTime.Today, the server's current
            // date, while the status is missing or Active. Completed needs a status of type
            // Closed. An activity with no status can therefore count as overdue but never as
            // completed.
            return new ActivityCountDto
            {
                TotalActivities = activities.Count(),
                ActivitiesWithoutDeals = activities.Count(a => a.Deal == null),
                OverdueActivities = activities.Count(a => a.Date.Date < DateTime.Today &&
                                                          (a.ActivityStatus == null || a.ActivityStatus.StatusType == ActivityStatusType.Active)),
                CompletedActivities = activities.Count(a => a.ActivityStatus != null && a.ActivityStatus.StatusType == ActivityStatusType.Closed)
            };
        }
        
        /// <summary>
        /// Uses only the current window; the previous-period bounds from the preset are discarded,
        /// and no comparison figure is returned.
        /// </summary>
        public async Task<ResponseType> GetActivitiesWithoutStatus(ModuleAnalyticsFilter dto)
        {
            try
            {
                var filterStartDate = DateTime.MinValue;
                var filterEndDate = DateTime.MinValue;

                
                // The two discards drop the previous-period bounds that GetFilteredDates also
                // returns.
                if(dto.FilterBy != null)
                {
                    (filterStartDate, filterEndDate, _ , _) =
                        _analyticsSharedRepo.GetFilteredDates(dto.FilterBy);
                }
                
                // Custom bounds are built exactly as in GetActivitiesCount, so both endpoints
                // agree on what a given day range includes.
                if (dto.StartDate != null && dto.EndDate != null)
                {
                    filterStartDate = new DateTime(
                        dto.StartDate.Value.Year,
                        dto.StartDate.Value.Month,
                        dto.StartDate.Value.Day,
                        0,
                        0,
                        0
                    );
                    filterEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                }

                // The worker returns a plain integer, which becomes the response Data as is.
                var activitiesWithoutStatus = await ActivitiesWithoutStatus(filterStartDate, filterEndDate);

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Data fetched successfully.",  
                    Data = activitiesWithoutStatus
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
        
        /// <summary>
        /// Counts activities that have no status, using the same three visibility scopes and the
        /// same created-or-updated day test as CountDealsAndActivities. The count is done in the
        /// database with CountAsync, so no rows are loaded and no timezone conversion of activity
        /// dates is needed.
        /// </summary>
        private async Task<int> ActivitiesWithoutStatus(DateTime startDate, DateTime endDate)
        {
            string userTimezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new Utils.Helper.ExtractParentId(_dbContext).GetParentIdAsync(authUserId);

            var visibilityLevel = await new GetVisibilityLevel(_dbContext).GetVisibilityAsync(authUserId, "Module Based Analytics");

            startDate = _timezoneHelper.ConvertToUtc(startDate, userTimezone);
            endDate = _timezoneHelper.ConvertToUtc(endDate, userTimezone);
            
            var activitiesCount = 0;
            
            // Same owner-or-All rule as the other workers; the missing-status test is added to
            // each scope's filter.
            if (parentId == authUserId || visibilityLevel == RoleEnums.VisibilityLevel.All)
            {
                activitiesCount = await _dbContext.Activities
                    .Include(a => a.ActivityStatus)
                    .Where(a => 
                        a.UserId == parentId && a.ActivityStatus == null && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .CountAsync();
            }
            else if (visibilityLevel == RoleEnums.VisibilityLevel.Team)
            {
                var userTeamIds = await _dbContext.UserTeams
                    .Where(ut => ut.UserId == authUserId)
                    .Select(ut => ut.TeamId)
                    .ToListAsync();

                // The Include calls do not change a count query's result; the filter alone decides
                // what is counted.
                activitiesCount = await _dbContext.Activities
                    .Include(a => a.ActivityTeams)
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.Deal)
                    .Where(a =>
                        (a.ActivityTeams.Any(at => userTeamIds.Contains(at.TeamId))
                        || a.ActivityUsers.Any(au => au.UserId == authUserId))
                        && a.ActivityStatus == null
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .CountAsync();
            }
            else
            {
                activitiesCount = await _dbContext.Activities
                    .Include(a => a.ActivityUsers)
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.Deal)
                    .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId)
                        && a.ActivityStatus == null
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .CountAsync();
            }
            
            // Stays 0 only when nothing in scope matches; every branch assigns the count.
            return activitiesCount;
        }
        
        /// <summary>
        /// Returns three parallel lists in the same order: first letters for short chart labels,
        /// full names, and the number of activity links per user.
        /// </summary>
        public async Task<ResponseType> GetMostActivitiesByUsers(ModuleAnalyticsFilter dto)
        {
            try
            {
                var filterStartDate = DateTime.MinValue;
                var filterEndDate = DateTime.MinValue;
                
                if(dto.FilterBy != null)
                {
                    (filterStartDate, filterEndDate, _ , _) =
                        _analyticsSharedRepo.GetFilteredDates(dto.FilterBy);
                }
                
                if (dto.StartDate != null && dto.EndDate != null)
                {
                    filterStartDate = new DateTime(
                        dto.StartDate.Value.Year,
                        dto.StartDate.Value.Month,
                        dto.StartDate.Value.Day,
                        0,
                        0,
                        0
                    );
                    filterEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                }
                
                // The worker's UserLabel element is deconstructed here as usernamesLabel, which is
                // the name it carries in the response.
                var (usernames, wonActivities, usernamesLabel) = await MostActivitiesByUsers(filterStartDate, filterEndDate);

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Data fetched successfully.",  
                    Data = new
                    {
                        usernames,
                        usernamesLabel,
                        wonActivities
                    }
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
        
        /// <summary>
        /// Ranks users by how many activity links they have in the window. In the owner and Team
        /// scopes, only the top ten are kept. Users are grouped by Name, so two users with the same
        /// name are merged into one entry. The three returned lists share one ordering and one
        /// length.
        /// </summary>
        private async Task<(List<string> Usernames, List<int> WonActivities, List<string> UserLabel)> MostActivitiesByUsers(DateTime startDate, DateTime endDate)
        {
            string userTimezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new Utils.Helper.ExtractParentId(_dbContext).GetParentIdAsync(authUserId);

            var visibilityLevel = await new GetVisibilityLevel(_dbContext).GetVisibilityAsync(authUserId, "Module Based Analytics");

            startDate = _timezoneHelper.ConvertToUtc(startDate, userTimezone);
            endDate = _timezoneHelper.ConvertToUtc(endDate, userTimezone);
            
            // The three lists start empty, so an empty scope yields three empty lists rather than
            // null.
            List<string> usernames=new List<string>();
            List<string> userLabel=new List<string>();
            List<int> wonActivities=new List<int>();
            
            if (parentId == authUserId || visibilityLevel == RoleEnums.VisibilityLevel.All)
            {
                var activities = await _dbContext.Activities
                    .Include(a => a.ActivityUsers)
                    .ThenInclude(au => au.User)
                    .Where(a => 
                        a.UserId == parentId && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();
                
                // Each activity contributes one entry per assigned user. If Ana is on three
                // activities and Ben on two, the groups are Ana:3 and Ben:2 in that order. Ties
                // keep the order in which the names were first met.
                var top10Activities = activities
                    .SelectMany(a => a.ActivityUsers) 
                    .GroupBy(au => au.User.Name)
                    .OrderByDescending(g => g.Count()) 
                    .Take(10)
                    .ToList();
                

                // Substring(0, 1) takes the first character of each name, giving "A" and "B" for
                // the example above. A user with an empty name would make this throw, and the
                // outer catch would turn that into a 500 response.
                usernames=(top10Activities.Select(g => g.Key.Substring(0,1))).ToList();
                wonActivities= (top10Activities.Select(g => g.Count())).ToList();
                userLabel=(top10Activities.Select(g => g.Key)).ToList();
                
            }
            else if (visibilityLevel == RoleEnums.VisibilityLevel.Team)
            {
                // The caller's team ids limit the activities to those linked to at least one of
                // these teams.
                var userTeamIds = await _dbContext.UserTeams
                    .Where(ut => ut.UserId == authUserId)
                    .Select(ut => ut.TeamId)
                    .ToListAsync();

                // The Include chain loads, for each linked team, its members and their users,
                // because the ranking counts team members rather than assigned users. Unlike the
                // Team scope in the other workers, activities assigned to the caller directly are
                // not included here.
                var activities = await _dbContext.Activities
                    .Include(a => a.ActivityTeams)
                    .ThenInclude(a => a.Team)
                    .ThenInclude(t => t.UserTeams)
                    .ThenInclude(t => t.User)
                    .Where(a =>
                        a.ActivityTeams.Any(at => userTeamIds.Contains(at.TeamId))
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();

                // Every member of every linked team counts once per activity. A user who belongs
                // to two teams linked to the same activity is therefore counted twice for it.
                // Members of linked teams the caller does not belong to are counted as well.
                var top10Activities = activities
                    .SelectMany(a => a.ActivityTeams.SelectMany(at => at.Team.UserTeams.Select(ut => ut.User))) 
                    .GroupBy(u => u.Name)
                    .OrderByDescending(g => g.Count()) 
                    .Take(10)
                    .ToList();

                usernames = (top10Activities.Select(g => g.Key.Substring(0, 1))).ToList();
                wonActivities = (top10Activities.Select(g => g.Count())).ToList();
                userLabel = (top10Activities.Select(g => g.Key)).ToList();
            }
            else
            {
                // Only activities the caller is assigned to are loaded, but every user assigned to
                // those activities is ranked.
                var activities = await _dbContext.Activities
                    .Include(a => a.ActivityUsers)
                    .ThenInclude(au => au.User)
                    .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId)
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .ToListAsync();

                // This branch has no Take(10), so every user found on the caller's activities is
                // returned.
                var top10Activities = activities
                    .SelectMany(a => a.ActivityUsers)
                    .GroupBy(au => au.User.Name)
                    .OrderByDescending(g => g.Count())
                    .ToList();

                usernames = (top10Activities.Select(g => g.Key.Substring(0, 1))).ToList();
                wonActivities = (top10Activities.Select(g => g.Count())).ToList();
                userLabel = (top10Activities.Select(g => g.Key)).ToList();
            }
            
            // The tuple elements are returned in the order usernames, counts, labels, which is the
            // order the caller deconstructs them.
            return (usernames, wonActivities, userLabel);
        }
        
        /// <summary>
        /// Filters the list by an optional status id. Only the current window is used, and the
        /// previous-period bounds from the preset are discarded.
        /// </summary>
        public async Task<ResponseType> GetRecentActivities(ModuleAnalyticsFilter dto)
        {
            try
            {
                var filterStartDate = DateTime.MinValue;
                var filterEndDate = DateTime.MinValue;
                
                if(dto.FilterBy != null)
                {
                    (filterStartDate, filterEndDate, _ , _) =
                        _analyticsSharedRepo.GetFilteredDates(dto.FilterBy);
                }
                
                if (dto.StartDate != null && dto.EndDate != null)
                {
                    filterStartDate = new DateTime(
                        dto.StartDate.Value.Year,
                        dto.StartDate.Value.Month,
                        dto.StartDate.Value.Day,
                        0,
                        0,
                        0
                    );
                    filterEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                }
                
                // statusId is passed through unchecked; an empty or null value means no status
                // filter.
                var activities = await RecentActivities(filterStartDate, filterEndDate, dto.statusId);

                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Data fetched successfully.",  
                    Data = activities
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
        
        /// <summary>
        /// Builds one IQueryable per visibility scope, adds the optional status filter, and
        /// projects each activity to its name, status name and creation time. Results are ordered
        /// newest first by CreatedAt. Activities with no status are always excluded, and CreatedOn
        /// is returned as stored, without conversion to the caller's timezone.
        /// </summary>
        private async Task<List<RecentActivityDto>> RecentActivities(
            DateTime startDate, DateTime endDate, string statusId)
        {
            string userTimezone = _jwtToken.ExtractTimezone();
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new Utils.Helper.ExtractParentId(_dbContext).GetParentIdAsync(authUserId);

            var visibilityLevel = await new GetVisibilityLevel(_dbContext).GetVisibilityAsync(authUserId, "Module Based Analytics");

            startDate = _timezoneHelper.ConvertToUtc(startDate, userTimezone);
            endDate = _timezoneHelper.ConvertToUtc(endDate, userTimezone);

            // Kept as IQueryable so the status filter can still be added before anything runs in
            // the database.
            IQueryable<Activity> query;

            if (parentId == authUserId || visibilityLevel == RoleEnums.VisibilityLevel.All)
            {
                // AsNoTracking is used because the results are only projected and read, never
                // changed.
                query = _dbContext.Activities
                    .AsNoTracking()
                    .Include(a => a.ActivityStatus)
                    .Where(a =>
                        a.UserId == parentId
                        && a.ActivityStatus != null
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .OrderByDescending(a => a.CreatedAt);
            }
            else if (visibilityLevel == RoleEnums.VisibilityLevel.Team)
            {
                // Team ids are materialized first so the scope query can test team links against
                // an in-memory list.
                var userTeamIds = await _dbContext.UserTeams
                    .Where(ut => ut.UserId == authUserId)
                    .Select(ut => ut.TeamId)
                    .ToListAsync();

                // In this worker the Team scope covers team-linked activities only, not activities
                // assigned to the caller directly.
                query = _dbContext.Activities
                    .AsNoTracking()
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.ActivityTeams)
                    .Where(a =>
                        a.ActivityTeams.Any(at => userTeamIds.Contains(at.TeamId))
                        && a.ActivityStatus != null
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date) ||
                            (a.UpdatedAt.Date >= startDate.Date && a.UpdatedAt.Date <= endDate.Date)
                        )
                    )
                    .OrderByDescending(a => a.CreatedAt);
            }
            else
            {
                // This scope checks only the creation date, so an activity created before the
                // window but updated inside it is not listed, unlike the other scopes.
                query = _dbContext.Activities
                    .AsNoTracking()
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.ActivityUsers)
                    .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId)
                        && a.ActivityStatus != null
                        && (
                            (a.CreatedAt.Date >= startDate.Date && a.CreatedAt.Date <= endDate.Date)
                        )
                    )
                    .OrderByDescending(a => a.CreatedAt);
            }
            
            if (!string.IsNullOrEmpty(statusId))
            {
                // Guid.Parse throws FormatException on a value that is not a GUID, and the catch
                // in GetRecentActivities turns that into a 500 response.
                query = query.Where(a => a.ActivityStatusId == Guid.Parse(statusId));
            }

            // Any() runs a separate existence query; when it finds nothing, an empty list is
            // returned without running the projection.
            if (!query.Any())
                return new List<RecentActivityDto>();
            

            // The projection reads ActivityStatus.Name in SQL, which is why each scope requires a
            // non-null status. Only three columns come back, and the ordering set on the query is
            // kept.
            var groupedActivities =await query.Select(a => new RecentActivityDto
            {
                ActivityName = a.Name,
                Status = a.ActivityStatus.Name,
                CreatedOn = a.CreatedAt
            }).ToListAsync();

            return groupedActivities;
        }
        
            }
        
}
