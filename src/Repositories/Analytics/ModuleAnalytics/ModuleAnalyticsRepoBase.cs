using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Models;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    /// <summary>
    /// What the contact, deal, organization, pipeline and product analytics share: the filter's
    /// periods, the caller's visibility ("Module Based Analytics", as ActivityAnalyticsRepo reads
    /// it), counts with progress against the previous period, and the response shape.
    /// </summary>
    public abstract class ModuleAnalyticsRepoBase
    {
        protected readonly DatabaseContext _dbContext;
        protected readonly IJwtToken _jwtToken;
        protected readonly ITimezoneHelper _timezoneHelper;
        protected readonly IAnalyticsSharedRepo _analyticsSharedRepo;

        protected ModuleAnalyticsRepoBase(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo)
        {
            this._dbContext = _dbContext;
            this._jwtToken = _jwtToken;
            this._timezoneHelper = _timezoneHelper;
            this._analyticsSharedRepo = _analyticsSharedRepo;
        }

        /// <summary>
        /// The current and previous periods in UTC: FilterBy first, an explicit StartDate/EndDate
        /// pair (whole days) overriding it. With neither, both periods are DateTime.MinValue.
        /// </summary>
        protected (DateTime Start, DateTime End, DateTime PreviousStart, DateTime PreviousEnd) GetPeriods(ModuleAnalyticsFilter dto)
        {
            var (start, end, previousStart, previousEnd) = (DateTime.MinValue, DateTime.MinValue, DateTime.MinValue, DateTime.MinValue);
            if (dto.FilterBy != null)
            {
                (start, end, previousStart, previousEnd) = _analyticsSharedRepo.GetFilteredDates(dto.FilterBy);
            }
            if (dto.StartDate != null && dto.EndDate != null)
            {
                start = dto.StartDate.Value.Date;
                end = dto.EndDate.Value.Date.AddDays(1).AddTicks(-1);
                (previousStart, previousEnd) = _analyticsSharedRepo.GetPreviousPeriod(start, end);
            }
            var timezone = _jwtToken.ExtractTimezone();
            return (_timezoneHelper.ConvertToUtc(start, timezone), _timezoneHelper.ConvertToUtc(end, timezone),
                _timezoneHelper.ConvertToUtc(previousStart, timezone), _timezoneHelper.ConvertToUtc(previousEnd, timezone));
        }

        /// <summary>
        /// The caller, the account owner, the visibility (All for the owner) and the caller's teams.
        /// </summary>
        protected async Task<(Guid UserId, Guid ParentId, VisibilityLevel Visibility, List<Guid> TeamIds)> GetScope()
        {
            var authUserId = _jwtToken.ExtractUserId();
            var parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(authUserId);
            var visibility = parentId == authUserId
                ? VisibilityLevel.All
                : await new GetVisibilityLevel(_dbContext).GetVisibilityAsync(authUserId, "Module Based Analytics");
            var teamIds = await _dbContext.UserTeams.Where(ut => ut.UserId == authUserId).Select(ut => ut.TeamId).ToListAsync();
            return (authUserId, parentId, visibility, teamIds);
        }

        /// <summary>
        /// Deals the caller sees, as the dashboard selects them: the account's with All, those of
        /// the caller's teams or assigned to the caller with Team, else those assigned to the caller.
        /// </summary>
        protected async Task<IQueryable<Deal>> VisibleDeals()
        {
            var (authUserId, parentId, visibility, teamIds) = await GetScope();
            var deals = _dbContext.Deals.AsNoTracking().Where(d => !d.IsDeleted);
            return visibility switch
            {
                VisibilityLevel.All => deals.Where(d => d.UserId == parentId),
                VisibilityLevel.Team => deals.Where(d => d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)) || d.DealUsers.Any(du => du.UserId == authUserId)),
                _ => deals.Where(d => d.DealUsers.Any(du => du.UserId == authUserId))
            };
        }

        /// <summary>
        /// Rows created or updated inside the period (as deals and activities are counted).
        /// </summary>
        protected static IQueryable<T> InPeriod<T>(IQueryable<T> query, DateTime start, DateTime end) where T : BaseModel =>
            query.Where(x => (x.CreatedAt >= start && x.CreatedAt <= end) || (x.UpdatedAt >= start && x.UpdatedAt <= end));

        protected static IQueryable<T> CreatedIn<T>(IQueryable<T> query, DateTime start, DateTime end) where T : BaseModel =>
            query.Where(x => x.CreatedAt >= start && x.CreatedAt <= end);

        protected object Progress(int current, int previous) =>
            new { current, previous, progress = _analyticsSharedRepo.CalculateProgressPercentage(current, previous) };

        /// <summary>
        /// Sums with their progress, computed on the whole amounts.
        /// </summary>
        protected object Progress(double current, double previous) =>
            new { current, previous, progress = _analyticsSharedRepo.CalculateProgressPercentage((int)Math.Round(current), (int)Math.Round(previous)) };

        /// <summary>
        /// Each named count over the current and the previous period, with its progress.
        /// </summary>
        protected async Task<Dictionary<string, object>> Counts<T>(ModuleAnalyticsFilter dto, Func<DateTime, DateTime, IQueryable<T>> query,
            params (string Name, Expression<Func<T, bool>> Predicate)[] counts)
        {
            var (start, end, previousStart, previousEnd) = GetPeriods(dto);
            var result = new Dictionary<string, object>();
            foreach (var (name, predicate) in counts)
            {
                result[name] = Progress(await query(start, end).CountAsync(predicate), await query(previousStart, previousEnd).CountAsync(predicate));
            }
            return result;
        }

        /// <summary>
        /// Users of a top list as the activity analytics names them: initials and full names, in
        /// the order given; the caller adds the figures under their own keys.
        /// </summary>
        protected static Dictionary<string, object> ByUsers(List<string> names) => new()
        {
            ["usernames"] = names.Select(n => n.Length > 0 ? n[..1] : "").ToList(),
            ["usernamesLabel"] = names
        };

        protected static async Task<ResponseType> Fetch(Func<Task<object>> work)
        {
            try
            {
                return new ResponseType { StatusCode = StatusCodes.Status200OK, Message = "Data fetched successfully.", Data = await work() };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = StatusCodes.Status500InternalServerError, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
