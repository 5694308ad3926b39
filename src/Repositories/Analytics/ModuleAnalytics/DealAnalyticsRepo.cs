using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.Enums;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    /// <summary>
    /// Deals created or updated in the period. Won and lost deals are those on the boards named
    /// "Won" and "Loss", as everywhere in the pipelines; every other board is open.
    /// </summary>
    public class DealAnalyticsRepo : ModuleAnalyticsRepoBase, IDealAnalyticsRepo
    {
        private readonly IActivityAnalyticsRepo _activityAnalyticsRepo;

        public DealAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo, IActivityAnalyticsRepo _activityAnalyticsRepo)
            : base(_dbContext, _jwtToken, _timezoneHelper, _analyticsSharedRepo)
        {
            this._activityAnalyticsRepo = _activityAnalyticsRepo;
        }

        /// <summary>
        /// Deal counts and the counts of those deals' activities created or updated in the period,
        /// each against the previous period.
        /// </summary>
        public Task<ResponseType> GetDealsActivtiesCount(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var deals = await VisibleDeals();
            var counts = await Counts(filter, (start, end) => InPeriod(deals, start, end),
                ("totalDeals", d => true),
                ("openDeals", d => d.Board.Name != "Won" && d.Board.Name != "Loss"),
                ("wonDeals", d => d.Board.Name == "Won"),
                ("lostDeals", d => d.Board.Name == "Loss"),
                ("dealsWithoutActivities", d => !d.Activities.Any()));
            var activities = _dbContext.Activities.AsNoTracking().Where(a => !a.IsDeleted && deals.Any(d => d.Id == a.DealId));
            foreach (var count in await Counts(filter, (start, end) => InPeriod(activities, start, end),
                ("totalActivities", a => true),
                ("completedActivities", a => a.ActivityStatus != null && a.ActivityStatus.StatusType == ActivityStatusType.Closed)))
            {
                counts.Add(count.Key, count.Value);
            }
            return counts;
        });

        /// <summary>
        /// Amounts of won deals per assigned user (top 10), and the total against the previous period.
        /// </summary>
        public Task<ResponseType> GetRevenueByUsers(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, previousStart, previousEnd) = GetPeriods(filter);
            var won = (await VisibleDeals()).Where(d => d.Board.Name == "Won");
            var users = await InPeriod(won, start, end)
                .SelectMany(d => d.DealUsers.Select(du => new { du.User.Name, Amount = d.Amount ?? 0 }))
                .GroupBy(u => u.Name)
                .Select(g => new { Name = g.Key, Revenue = g.Sum(u => u.Amount) })
                .OrderByDescending(u => u.Revenue)
                .Take(10)
                .ToListAsync();
            var current = await InPeriod(won, start, end).SumAsync(d => d.Amount ?? 0);
            var previous = await InPeriod(won, previousStart, previousEnd).SumAsync(d => d.Amount ?? 0);
            var result = ByUsers(users.Select(u => u.Name).ToList());
            result["revenue"] = users.Select(u => u.Revenue).ToList();
            result["totalRevenue"] = Progress(current, previous);
            return result;
        });

        public Task<ResponseType> GetRecentActivities(ModuleAnalyticsFilter filter) => _activityAnalyticsRepo.GetRecentActivities(filter);

        /// <summary>
        /// Per assigned user (top 10 by deals): deals assigned, open, won and lost in the period.
        /// </summary>
        public Task<ResponseType> GetUsersEngagedDeals(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            var users = (await InPeriod(await VisibleDeals(), start, end)
                    .SelectMany(d => d.DealUsers.Select(du => new { du.User.Name, Board = d.Board.Name }))
                    .ToListAsync())
                .GroupBy(u => u.Name)
                .OrderByDescending(g => g.Count())
                .Take(10)
                .ToList();
            var result = ByUsers(users.Select(g => g.Key).ToList());
            result["assigned"] = users.Select(g => g.Count()).ToList();
            result["open"] = users.Select(g => g.Count(u => u.Board != "Won" && u.Board != "Loss")).ToList();
            result["won"] = users.Select(g => g.Count(u => u.Board == "Won")).ToList();
            result["lost"] = users.Select(g => g.Count(u => u.Board == "Loss")).ToList();
            return result;
        });

        /// <summary>
        /// Deals per pipeline in the period, most first.
        /// </summary>
        public Task<ResponseType> GetDealsByPipelines(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            var pipelines = await InPeriod(await VisibleDeals(), start, end)
                .GroupBy(d => d.Board.Pipeline.Name)
                .Select(g => new { Name = g.Key, Deals = g.Count() })
                .OrderByDescending(p => p.Deals)
                .ToListAsync();
            return new { pipelines = pipelines.Select(p => p.Name).ToList(), deals = pipelines.Select(p => p.Deals).ToList() };
        });

        public Task<ResponseType> GetDealsByStages(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var stages = await ByStages(filter);
            return new { stages = stages.Select(s => s.Name).ToList(), deals = stages.Select(s => s.Deals).ToList() };
        });

        public Task<ResponseType> GetStageWisePipelineValue(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var stages = await ByStages(filter);
            return new { stages = stages.Select(s => s.Name).ToList(), values = stages.Select(s => s.Value).ToList() };
        });

        /// <summary>
        /// Deals of the period per stage (board name, across pipelines) in board order: count and
        /// summed amount.
        /// </summary>
        private async Task<List<(string Name, int Deals, double Value)>> ByStages(ModuleAnalyticsFilter filter)
        {
            var (start, end, _, _) = GetPeriods(filter);
            var stages = await InPeriod(await VisibleDeals(), start, end)
                .GroupBy(d => d.Board.Name)
                .Select(g => new { Name = g.Key, Index = g.Min(d => d.Board.Index), Deals = g.Count(), Value = g.Sum(d => d.Amount ?? 0) })
                .OrderBy(s => s.Index)
                .ToListAsync();
            return stages.Select(s => (s.Name, s.Deals, s.Value)).ToList();
        }
    }
}
