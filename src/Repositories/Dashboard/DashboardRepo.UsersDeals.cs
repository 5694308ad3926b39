/*
 * Builds dashboard chart data from deals for the signed-in user, using the timezone, date format
 * and user id read from the token. GetRevenueByUsers chooses which Won deals the user may see by
 * visibility level, keeps those created or updated in the range, can narrow them to one user or
 * team id, and sums their amounts per day. GetUsersDeals turns a preset filter or an explicit date
 * range into UTC bounds and fetches per-user counts through GetDealsByUser. It then converts the
 * bounds back to local time to build category labels and totals the assigned, open, won and lost
 * counts under each label. CalculatePercentageChange turns two revenue totals into a capped
 * percentage.
 */
using syreren.Configurations;
using syreren.DTO.Dashboard;
using syreren.Models;
using syreren.Repositories.Dashboard;
using syreren.Utils.Enums.Dashboard;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.Dashboard
{
    public partial class DashboardRepo : IDashboardRepo
    {
        private async Task<List<RevenueResponseDto>> GetRevenueByUsers(DateTime startDate, DateTime endDate, string? userTeamId)
        {
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateformat = _jwtToken.ExtractDateFormat();
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
            var getVisibility = new GetVisibilityLevel(_context);
            var end = await getVisibility.GetVisibilityAsync(authUserId, "Dashboard");
            var deals = new List<Deal>();
            // The parent account itself, or a user with All visibility, sees every Won deal owned
            // by the parent id. Team visibility sees Won deals linked to any of the user's teams
            // or to the user directly. Any other level sees only Won deals the user is linked to.
            if (parentId == authUserId || end == Utils.Enums.RoleEnums.VisibilityLevel.All)
            {
                deals = await _context.Deals.AsNoTracking().Include(d => d.DealTeams).Include(d => d.DealUsers).Include(d => d.Board).AsNoTracking().Where(d => d.Board.Name == "Won" && d.UserId == parentId).ToListAsync();
            }
            else if (end == Utils.Enums.RoleEnums.VisibilityLevel.Team)
            {
                // Team ids are loaded first so the deal query can test membership with Contains.
                var TeamIds = await _context.UserTeams.Where(x => x.UserId == authUserId).Select(x => x.TeamId).ToListAsync();
                deals = await _context.Deals.AsNoTracking().Include(d => d.DealTeams).Include(d => d.DealUsers).Include(d => d.Board).AsNoTracking().Where(d => d.Board.Name == "Won" && (d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId)) || d.DealUsers.Any(dt => dt.UserId == authUserId))).ToListAsync();
            }
            else
            {
                deals = await _context.Deals.AsNoTracking().Include(d => d.DealUsers).Include(d => d.Board).AsNoTracking().Where(d => d.Board.Name == "Won" && d.DealUsers.Any(dt => dt.UserId == authUserId)).ToListAsync();
            }
            // This filter runs in memory on the loaded list. A deal is kept if either its creation
            // or its update time lies in the range.
            var dealList = deals.Where(d => TimeRange.IsWithinDateRange(d.CreatedAt, startDate, endDate) ||
                                  TimeRange.IsWithinDateRange(d.UpdatedAt, startDate, endDate)).ToList();

            if (!string.IsNullOrEmpty(userTeamId))
            {
                // The same id is matched against both deal users and deal teams. Guid.Parse throws
                // FormatException for a string that is not a GUID.
                dealList = dealList.Where(d => d.DealUsers.Any(du => du.UserId == Guid.Parse(userTeamId)) || d.DealTeams.Any(dt => dt.TeamId == Guid.Parse(userTeamId))).ToList();
            }

            // Each deal contributes once, under its update day when that falls in the range and
            // under its creation day otherwise.
            var result = dealList
                .Select(d => new { Date = TimeRange.IsWithinDateRange(d.UpdatedAt, startDate, endDate) ? d.UpdatedAt : d.CreatedAt, Deal = d })
                .GroupBy(d => d.Date.Date)
                .Select(g => new RevenueResponseDto
                {
                    Date = _timezoneHelper.ConvertToLocalTime(g.Key, userTimezone).ToString(userDateformat),
                    TotalAmount = g.Sum(d => d.Deal.Amount ?? 0),
                })
                .ToList();
            return result;
        }
        /// <summary>
        /// For example, 150 against 100 gives 50, and 300 against 100 gives 200, capped to 100. 50
        /// against 100 gives -50, since there is no lower bound. When the previous total is 0, any
        /// nonzero current total gives 100, even a negative one.
        /// </summary>
        private static double CalculatePercentageChange(double currentRevenue, double previousRevenue)
        {
            if (currentRevenue == 0 && previousRevenue == 0)
            {
                return 0;
            }
            if (previousRevenue == 0)
            {
                return 100;
            }

            var change = ((currentRevenue - previousRevenue) / previousRevenue) * 100;

            // Cap the change at 100% and round to the nearest whole number
            return Math.Min(Math.Round(change), 100);
        }
        public async Task<ResponseType> GetUsersDeals(DashboardFilteringDto dto)
        {
            try
            {
                var userTimezone = _jwtToken.ExtractTimezone();
                List<string>? categories = null;
                double? duration = 0;
                var assignedCounts = new List<int>();
                var openCounts = new List<int>();
                var wonCounts = new List<int>();
                var lossCounts = new List<int>();
                var currentStartDate = DateTime.MinValue;
                var currentEndDate = DateTime.MinValue;
                if (dto.FilterBy.HasValue)
                {
                    (currentStartDate, currentEndDate, _, _) = GetFilteredDates(dto.FilterBy.Value);
                    currentStartDate = _timezoneHelper.ConvertToUtc(currentStartDate, userTimezone);
                    currentEndDate = _timezoneHelper.ConvertToUtc(currentEndDate, userTimezone);
                }
                // When both a preset filter and explicit dates are given, the explicit dates
                // replace the preset bounds.
                if (dto.StartDate.HasValue && dto.EndDate.HasValue)
                {
                    // The start becomes midnight of StartDate and the end becomes the last tick of
                    // EndDate's day, so the whole final day is included. Both are treated as
                    // user-local before conversion to UTC.
                    var inclusiveEndDate = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                    var Enddate = new DateTime(dto.StartDate.Value.Year, dto.StartDate.Value.Month, dto.StartDate.Value.Day, 0, 0, 0);
                    currentStartDate = _timezoneHelper.ConvertToUtc(Enddate, userTimezone);
                    currentEndDate = _timezoneHelper.ConvertToUtc(inclusiveEndDate, userTimezone);
                }
                var dealsByUser = await GetDealsByUser(currentStartDate, currentEndDate, dto.DealsUserTeamId);
                // The bounds go back to local time so the labels follow the user's calendar. When
                // both branches apply, the conversion happens only here and the date branch skips
                // it, which avoids shifting the bounds twice.
                if (dto.FilterBy.HasValue)
                {
                    currentStartDate = _timezoneHelper.ConvertToLocalTime(currentStartDate, userTimezone);
                    currentEndDate = _timezoneHelper.ConvertToLocalTime(currentEndDate, userTimezone);
                    categories = GenerateCategoriesByFilter(dto.FilterBy.Value, currentStartDate, currentEndDate);
                }
                if (dto.StartDate.HasValue && dto.EndDate.HasValue)
                {
                    if (!dto.FilterBy.HasValue)
                    {
                        currentStartDate = _timezoneHelper.ConvertToLocalTime(currentStartDate, userTimezone);
                        currentEndDate = _timezoneHelper.ConvertToLocalTime(currentEndDate, userTimezone);
                    }
                    categories = GenerateCategoriesByDateRange(currentStartDate, currentEndDate);
                    // duration is set only for explicit ranges and stays 0 for preset filters.
                    // FormatDateForGrouping receives it along with the filter.
                    duration = (currentEndDate - currentStartDate).TotalDays;
                }
                // If neither a filter nor both dates are given, categories is still null here. The
                // resulting exception is caught below and returned as a 500.
                foreach (var category in categories!)
                {
                    // Each entry's Date string is parsed and reformatted with the same filter and
                    // duration so it can be compared with the label. filteredDeals is deferred, so
                    // it is evaluated again for each of the four sums.
                    var filteredDeals = dealsByUser.Where(g => FormatDateForGrouping(DateTime.Parse(g.Date), dto.FilterBy, duration) == category);
                    assignedCounts.Add(filteredDeals.Sum(d => d.Assigned));
                    openCounts.Add(filteredDeals.Sum(d => d.Open));
                    wonCounts.Add(filteredDeals.Sum(d => d.Won));
                    lossCounts.Add(filteredDeals.Sum(d => d.Loss));
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Deals by User fetch successfully",
                    Data = new { categories, assignedCounts, openCounts, wonCounts, lossCounts },
                };
            }
            catch (Exception ex)
            {
                // The message prefers the inner exception's text when there is one.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message,
                };
            }
        }


    }
}
