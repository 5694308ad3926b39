using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Dashboard;
using syreren.Models;
using syreren.Utils.Enums.Dashboard;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Dashboard
{
    public partial class DashboardRepo(DatabaseContext _context, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper) : IDashboardRepo
    {
        private DatabaseContext _ctx => _context;

        /// <summary>
        /// The current week (from Monday), month or year and the period of the same kind before it.
        /// </summary>
        private static (DateTime start, DateTime end, DateTime previousStart, DateTime previousEnd) GetFilteredDates(DashboardFilterBy filter)
        {
            var today = DateTime.Now.Date;
            var start = filter switch
            {
                DashboardFilterBy.Week => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
                DashboardFilterBy.Month => new DateTime(today.Year, today.Month, 1),
                _ => new DateTime(today.Year, 1, 1)
            };
            var end = filter switch
            {
                DashboardFilterBy.Week => start.AddDays(7),
                DashboardFilterBy.Month => start.AddMonths(1),
                _ => start.AddYears(1)
            };
            var previousStart = filter switch
            {
                DashboardFilterBy.Week => start.AddDays(-7),
                DashboardFilterBy.Month => start.AddMonths(-1),
                _ => start.AddYears(-1)
            };
            return (start, end.AddTicks(-1), previousStart, start.AddTicks(-1));
        }

        /// <summary>The period of the same length that ends just before start.</summary>
        private static (DateTime start, DateTime end) GetPreviousPeriod(DateTime start, DateTime end) => (start - (end - start), start.AddTicks(-1));

        private static List<string> GenerateCategoriesByFilter(DashboardFilterBy filter, DateTime start, DateTime end) =>
            GenerateCategories(start, end, filter == DashboardFilterBy.Year);

        private static List<string> GenerateCategoriesByDateRange(DateTime start, DateTime end) =>
            GenerateCategories(start, end, (end - start).TotalDays > 31);

        /// <summary>One category per day ("yyyy-MM-dd") or per month ("yyyy-MM") from start to end.</summary>
        private static List<string> GenerateCategories(DateTime start, DateTime end, bool byMonth)
        {
            var categories = new List<string>();
            for (var d = byMonth ? new DateTime(start.Year, start.Month, 1) : start.Date; d <= end; d = byMonth ? d.AddMonths(1) : d.AddDays(1))
                categories.Add(d.ToString(byMonth ? "yyyy-MM" : "yyyy-MM-dd"));
            return categories;
        }

        /// <summary>The category a date falls in, as GenerateCategories names them.</summary>
        private static string FormatDateForGrouping(DateTime date, DashboardFilterBy? filter, double? duration) =>
            date.ToString(filter == DashboardFilterBy.Year || (filter == null && duration > 31) ? "yyyy-MM" : "yyyy-MM-dd");

        /// <summary>
        /// Per day: deals the caller may see, created or updated in the range, optionally only those of
        /// one user or team, counted as assigned, open, won ("Won" board) and lost ("Loss" board).
        /// </summary>
        private async Task<List<DealsCountResponseDto>> GetDealsByUser(DateTime startDate, DateTime endDate, string? userTeamId)
        {
            var userTimezone = _jwtToken.ExtractTimezone();
            var userDateFormat = _jwtToken.ExtractDateFormat();
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
            var visibility = await new GetVisibilityLevel(_context).GetVisibilityAsync(authUserId, "Dashboard");
            var teamIds = await _context.UserTeams.Where(x => x.UserId == authUserId).Select(x => x.TeamId).ToListAsync();
            var deals = await _context.Deals.AsNoTracking().Include(d => d.DealTeams).Include(d => d.DealUsers).Include(d => d.Board)
                .Where(d => parentId == authUserId || visibility == VisibilityLevel.All ? d.UserId == parentId
                    : visibility == VisibilityLevel.Team ? d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)) || d.DealUsers.Any(du => du.UserId == authUserId)
                    : d.DealUsers.Any(du => du.UserId == authUserId))
                .ToListAsync();
            var dealList = deals.Where(d => d.CreatedAt.IsWithinDateRange(startDate, endDate) || d.UpdatedAt.IsWithinDateRange(startDate, endDate)).ToList();
            if (!string.IsNullOrEmpty(userTeamId))
                dealList = dealList.Where(d => d.DealUsers.Any(du => du.UserId == Guid.Parse(userTeamId)) || d.DealTeams.Any(dt => dt.TeamId == Guid.Parse(userTeamId))).ToList();

            return dealList.GroupBy(d => d.CreatedAt.Date).Select(g => new DealsCountResponseDto
            {
                Date = _timezoneHelper.ConvertToLocalTime(g.Key, userTimezone).ToString(userDateFormat),
                Assigned = g.Count(),
                Open = g.Count(d => d.Board.Name != "Won" && d.Board.Name != "Loss"),
                Won = g.Count(d => d.Board.Name == "Won"),
                Loss = g.Count(d => d.Board.Name == "Loss")
            }).ToList();
        }
    }
}
