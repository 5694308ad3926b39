using System.Globalization;
using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.Enums.Analytics;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Analytics
{
    /// <summary>
    /// Periods, chart labels and progress for the module analytics repositories, and their
    /// drop-downs. Dates are in the caller's local time; the repositories turn them into UTC.
    /// </summary>
    public class AnalyticsSharedRepo : IAnalyticsSharedRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwtToken;
        private readonly ITimezoneHelper _timezoneHelper;

        public AnalyticsSharedRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper)
        {
            this._dbContext = _dbContext;
            this._jwtToken = _jwtToken;
            this._timezoneHelper = _timezoneHelper;
        }

        /// <summary>
        /// The preset's period, from its first to its last tick, and the period of the same unit
        /// (day, week from Monday, month, quarter) just before it. No preset gives DateTime.MinValue.
        /// </summary>
        public (DateTime currentStart, DateTime currentEnd, DateTime previousStart, DateTime previousEnd) GetFilteredDates(AnalyticsFilterBy? filterBy)
        {
            if (filterBy == null)
            {
                return (DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
            }
            var today = _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, _jwtToken.ExtractTimezone()).Date;
            Func<DateTime, int, DateTime> step = filterBy switch
            {
                AnalyticsFilterBy.Today or AnalyticsFilterBy.Yesterday => (d, n) => d.AddDays(n),
                AnalyticsFilterBy.Week or AnalyticsFilterBy.LastWeek => (d, n) => d.AddDays(7 * n),
                AnalyticsFilterBy.Month or AnalyticsFilterBy.LastMonth => (d, n) => d.AddMonths(n),
                _ => (d, n) => d.AddMonths(3 * n)
            };
            var start = filterBy switch
            {
                AnalyticsFilterBy.Today or AnalyticsFilterBy.Yesterday => today,
                AnalyticsFilterBy.Week or AnalyticsFilterBy.LastWeek => today.AddDays(-(((int)today.DayOfWeek + 6) % 7)),
                AnalyticsFilterBy.Month or AnalyticsFilterBy.LastMonth => new DateTime(today.Year, today.Month, 1),
                _ => new DateTime(today.Year, (today.Month - 1) / 3 * 3 + 1, 1)
            };
            if (filterBy is AnalyticsFilterBy.Yesterday or AnalyticsFilterBy.LastWeek or AnalyticsFilterBy.LastMonth or AnalyticsFilterBy.LastQuarter)
            {
                start = step(start, -1);
            }
            return (start, step(start, 1).AddTicks(-1), step(start, -1), start.AddTicks(-1));
        }

        /// <summary>
        /// The same number of whole days just before the current period.
        /// </summary>
        public (DateTime previousStart, DateTime previousEnd) GetPreviousPeriod(DateTime currentStartDate, DateTime currentEndDate)
        {
            var days = (currentEndDate.Date - currentStartDate.Date).Days + 1;
            return (currentStartDate.Date.AddDays(-days), currentStartDate.Date.AddTicks(-1));
        }

        public List<string> GenerateCategoriesByFilter(AnalyticsFilterBy filterBy, DateTime startDate, DateTime endDate)
        {
            return Categories(startDate, endDate, Unit(filterBy, null));
        }

        public List<string> GenerateCategoriesByDateRange(DateTime startDate, DateTime endDate)
        {
            return Categories(startDate, endDate, Unit(null, (endDate - startDate).TotalDays));
        }

        /// <summary>
        /// The label of the category the date falls in: the preset decides the unit, else the
        /// range's length in days (up to a day: hours, a month: days, a year: months, else years).
        /// </summary>
        public string FormatDateForGrouping(DateTime date, AnalyticsFilterBy? filterBy, double? duration)
        {
            return Label(date, Unit(filterBy, duration));
        }

        /// <summary>
        /// Change from previous to current in whole percent: 0 when both are 0, 100 when only the
        /// previous is 0, capped at 100 (as the dashboard's percentage change).
        /// </summary>
        public double CalculateProgressPercentage(int current, int previous)
        {
            if (current == 0 && previous == 0)
            {
                return 0;
            }
            if (previous == 0)
            {
                return 100;
            }
            return Math.Min(Math.Round((current - previous) * 100.0 / previous), 100);
        }

        public Task<ResponseType> GetActivityStatusDDL() =>
            Dropdown(async parentId => await _dbContext.ActivityStatuses.Where(a => a.UserId == parentId).Select(a => new { a.Id, Label = a.Name }).ToListAsync());

        public Task<ResponseType> GetPipelinesDDL(ModuleAnalyticsFilter filter) =>
            Dropdown(async parentId => await _dbContext.Pipelines.Where(p => p.UserId == parentId && !p.IsDeleted).Select(p => new { p.Id, Label = p.Name }).ToListAsync());

        public Task<ResponseType> GetUsers() =>
            Dropdown(async parentId => await _dbContext.Users.Where(u => u.Id == parentId || u.ParentId == parentId).Select(u => new { u.Id, Label = u.Name }).ToListAsync());

        public Task<ResponseType> GetTeams() =>
            Dropdown(async parentId => await _dbContext.Teams.Where(t => t.UserId == parentId).Select(t => new { t.Id, Label = t.Name }).ToListAsync());

        private async Task<ResponseType> Dropdown(Func<Guid, Task<object>> load)
        {
            try
            {
                var parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(_jwtToken.ExtractUserId());
                return new ResponseType { StatusCode = 200, Message = "Data fetched successfully.", Data = await load(parentId) };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        private static string Unit(AnalyticsFilterBy? filterBy, double? duration) => filterBy switch
        {
            AnalyticsFilterBy.Today or AnalyticsFilterBy.Yesterday => "hour",
            AnalyticsFilterBy.Quarter or AnalyticsFilterBy.LastQuarter => "month",
            not null => "day",
            _ => duration <= 1 ? "hour" : duration <= 31 ? "day" : duration <= 366 ? "month" : "year"
        };

        private static string Label(DateTime date, string unit) => unit switch
        {
            "hour" => date.ToString("HH:00", CultureInfo.InvariantCulture),
            "day" => date.ToString("dd MMM", CultureInfo.InvariantCulture),
            "month" => date.ToString("MMM yyyy", CultureInfo.InvariantCulture),
            _ => date.ToString("yyyy", CultureInfo.InvariantCulture)
        };

        private static List<string> Categories(DateTime startDate, DateTime endDate, string unit)
        {
            var categories = new List<string>();
            var date = unit == "month" ? new DateTime(startDate.Year, startDate.Month, 1) : unit == "year" ? new DateTime(startDate.Year, 1, 1) : startDate.Date;
            for (; date <= endDate; date = unit == "hour" ? date.AddHours(1) : unit == "day" ? date.AddDays(1) : unit == "month" ? date.AddMonths(1) : date.AddYears(1))
            {
                categories.Add(Label(date, unit));
            }
            return categories;
        }
    }
}
