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
    public class OrganizationAnalyticsRepo : ModuleAnalyticsRepoBase, IOrganizationAnalyticsRepo
    {
        public OrganizationAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo) : base(_dbContext, _jwtToken, _timezoneHelper, _analyticsSharedRepo)
        {
        }

        /// <summary>
        /// Organizations created in the period and the previous one: all, with contacts, with deals.
        /// </summary>
        public Task<ResponseType> GetOrganizationsCount(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var organizations = await VisibleOrganizations();
            var deals = _dbContext.Deals.Where(d => !d.IsDeleted);
            return await Counts(filter, (start, end) => CreatedIn(organizations, start, end),
                ("totalOrganizations", o => true),
                ("organizationsWithContacts", o => o.Contacts.Any(c => !c.IsDeleted)),
                ("organizationsWithDeals", o => deals.Any(d => d.OrganizationId == o.Id)));
        });

        /// <summary>
        /// Organizations created in the period, newest first.
        /// </summary>
        public Task<ResponseType> GetRecentCreatedOrganizations(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            return await CreatedIn(await VisibleOrganizations(), start, end)
                .OrderByDescending(o => o.CreatedAt)
                .Select(o => new { o.Id, o.Name, o.Email, o.PhoneNumber, CreatedOn = o.CreatedAt })
                .ToListAsync();
        });

        /// <summary>
        /// The 10 organizations with the most deals created or updated in the period, with the
        /// deals' summed amount.
        /// </summary>
        public Task<ResponseType> GetOrganizationAnalysis(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            var organizations = await InPeriod(await VisibleDeals(), start, end)
                .Where(d => d.OrganizationId != null)
                .GroupBy(d => d.Organization.Name)
                .Select(g => new { Name = g.Key, Deals = g.Count(), Value = g.Sum(d => d.Amount ?? 0) })
                .OrderByDescending(o => o.Deals)
                .Take(10)
                .ToListAsync();
            return new
            {
                organizations = organizations.Select(o => o.Name).ToList(),
                deals = organizations.Select(o => o.Deals).ToList(),
                values = organizations.Select(o => o.Value).ToList()
            };
        });

        private async Task<IQueryable<Organization>> VisibleOrganizations()
        {
            var (authUserId, parentId, visibility, teamIds) = await GetScope();
            var organizations = _dbContext.Organizations.AsNoTracking().Where(o => !o.IsDeleted);
            return visibility switch
            {
                VisibilityLevel.All => organizations.Where(o => o.UserId == parentId),
                VisibilityLevel.Team => organizations.Where(o => o.OrganizationTeams.Any(ot => teamIds.Contains(ot.TeamId)) || o.OrganizationUsers.Any(ou => ou.UserId == authUserId)),
                _ => organizations.Where(o => o.OrganizationUsers.Any(ou => ou.UserId == authUserId))
            };
        }
    }
}
