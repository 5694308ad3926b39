using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Models;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    /// <summary>
    /// Pipelines the caller sees and their deals created or updated in the period; won and lost
    /// deals are those on the "Won" and "Loss" boards.
    /// </summary>
    public class PipelineAnalyticsRepo : ModuleAnalyticsRepoBase, IPipelineAnalyticsRepo
    {
        public PipelineAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo) : base(_dbContext, _jwtToken, _timezoneHelper, _analyticsSharedRepo)
        {
        }

        public Task<ResponseType> GetPipelinesWithDealsCount(ModuleAnalyticsFilter filter) => Fetch(async () =>
            (await Figures(filter)).OrderByDescending(p => p.Deals).Select(p => new { p.Id, p.Name, dealsCount = p.Deals }).ToList());

        /// <summary>
        /// Pipelines (existing by the period's end) with no deal in the period, against the previous period.
        /// </summary>
        public Task<ResponseType> GetPipelinesWithoutDeal(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var pipelines = await VisiblePipelines();
            var deals = await VisibleDeals();
            return await Counts(filter, (start, end) =>
            {
                var dealsInPeriod = InPeriod(deals, start, end);
                return pipelines.Where(p => p.CreatedAt <= end && !dealsInPeriod.Any(d => d.Board.PipelineId == p.Id));
            }, ("pipelinesWithoutDeals", p => true));
        });

        public Task<ResponseType> GetTop5PipelinesByWonDeals(ModuleAnalyticsFilter filter) => Fetch(async () =>
            Top5(await Figures(filter), p => p.Won, "wonDeals"));

        public Task<ResponseType> GetTop5PipelinesByLostDeals(ModuleAnalyticsFilter filter) => Fetch(async () =>
            Top5(await Figures(filter), p => p.Lost, "lostDeals"));

        public Task<ResponseType> GetTop5PipelinesWithHighestRevenue(ModuleAnalyticsFilter filter) => Fetch(async () =>
            Top5(await Figures(filter), p => p.Revenue, "revenue"));

        public Task<ResponseType> GetPipelinesConnectedWithUsersTeams(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var pipelines = await Figures(filter);
            return new
            {
                pipelines = pipelines.Select(p => p.Name).ToList(),
                users = pipelines.Select(p => p.Users).ToList(),
                teams = pipelines.Select(p => p.Teams).ToList()
            };
        });

        /// <summary>
        /// Summed deal amounts of the period (all, open, won, lost) against the previous period.
        /// </summary>
        public Task<ResponseType> GetPipelineValues(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, previousStart, previousEnd) = GetPeriods(filter);
            var deals = await VisibleDeals();
            async Task<double[]> Values(DateTime from, DateTime to)
            {
                var rows = await InPeriod(deals, from, to).Select(d => new { Board = d.Board.Name, Amount = d.Amount ?? 0 }).ToListAsync();
                return [rows.Sum(r => r.Amount), rows.Where(r => r.Board != "Won" && r.Board != "Loss").Sum(r => r.Amount),
                    rows.Where(r => r.Board == "Won").Sum(r => r.Amount), rows.Where(r => r.Board == "Loss").Sum(r => r.Amount)];
            }
            var (current, previous) = (await Values(start, end), await Values(previousStart, previousEnd));
            return new
            {
                totalValue = Progress(current[0], previous[0]),
                openValue = Progress(current[1], previous[1]),
                wonValue = Progress(current[2], previous[2]),
                lostValue = Progress(current[3], previous[3])
            };
        });

        public Task<ResponseType> GetPipelineOverview(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var pipelines = await Figures(filter);
            return new
            {
                pipelines = pipelines.Select(p => p.Name).ToList(),
                open = pipelines.Select(p => p.Deals - p.Won - p.Lost).ToList(),
                won = pipelines.Select(p => p.Won).ToList(),
                lost = pipelines.Select(p => p.Lost).ToList()
            };
        });

        private class PipelineFigures
        {
            public Guid Id { get; set; }
            public string Name { get; set; } = "";
            public int Deals { get; set; }
            public int Won { get; set; }
            public int Lost { get; set; }
            public double Revenue { get; set; }
            public int Users { get; set; }
            public int Teams { get; set; }
        }

        /// <summary>
        /// Per visible pipeline, by name: its deals of the period, won, lost, won amount, and the
        /// users and teams it is shared with.
        /// </summary>
        private async Task<List<PipelineFigures>> Figures(ModuleAnalyticsFilter filter)
        {
            var (start, end, _, _) = GetPeriods(filter);
            var deals = InPeriod(await VisibleDeals(), start, end);
            return await (await VisiblePipelines())
                .OrderBy(p => p.Name)
                .Select(p => new PipelineFigures
                {
                    Id = p.Id,
                    Name = p.Name,
                    Deals = deals.Count(d => d.Board.PipelineId == p.Id),
                    Won = deals.Count(d => d.Board.PipelineId == p.Id && d.Board.Name == "Won"),
                    Lost = deals.Count(d => d.Board.PipelineId == p.Id && d.Board.Name == "Loss"),
                    Revenue = deals.Where(d => d.Board.PipelineId == p.Id && d.Board.Name == "Won").Sum(d => d.Amount ?? 0),
                    Users = p.PipelineUsers.Count(),
                    Teams = p.PipelineTeams.Count()
                })
                .ToListAsync();
        }

        /// <summary>
        /// The five pipelines with the highest non-zero figure, highest first.
        /// </summary>
        private static Dictionary<string, object> Top5(List<PipelineFigures> pipelines, Func<PipelineFigures, double> figure, string name)
        {
            var top = pipelines.Where(p => figure(p) > 0).OrderByDescending(figure).Take(5).ToList();
            return new() { ["pipelines"] = top.Select(p => p.Name).ToList(), [name] = top.Select(figure).ToList() };
        }

        private async Task<IQueryable<Pipeline>> VisiblePipelines()
        {
            var (authUserId, parentId, visibility, teamIds) = await GetScope();
            var pipelines = _dbContext.Pipelines.AsNoTracking().Where(p => !p.IsDeleted);
            return visibility switch
            {
                VisibilityLevel.All => pipelines.Where(p => p.UserId == parentId),
                VisibilityLevel.Team => pipelines.Where(p => p.PipelineTeams.Any(pt => teamIds.Contains(pt.TeamId)) || p.PipelineUsers.Any(pu => pu.UserId == authUserId)),
                _ => pipelines.Where(p => p.PipelineUsers.Any(pu => pu.UserId == authUserId))
            };
        }
    }
}
