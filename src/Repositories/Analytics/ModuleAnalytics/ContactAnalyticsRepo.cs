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
    public class ContactAnalyticsRepo : ModuleAnalyticsRepoBase, IContactAnalyticsRepo
    {
        public ContactAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo) : base(_dbContext, _jwtToken, _timezoneHelper, _analyticsSharedRepo)
        {
        }

        /// <summary>
        /// Contacts created in the period and the previous one: all, with deals, without deals.
        /// </summary>
        public Task<ResponseType> GetContactCounts(ModuleAnalyticsFilter dto) => Fetch(async () =>
        {
            var contacts = await VisibleContacts();
            return await Counts(dto, (start, end) => CreatedIn(contacts, start, end),
                ("totalContacts", c => true),
                ("contactsWithDeals", c => c.ContactDeals.Any()),
                ("contactsWithoutDeals", c => !c.ContactDeals.Any()));
        });

        /// <summary>
        /// Contacts created per category (hour, day, month or year) of the period, for a chart.
        /// </summary>
        public Task<ResponseType> GetContactsAnalysis(ModuleAnalyticsFilter dto) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(dto);
            var createdAt = await CreatedIn(await VisibleContacts(), start, end).Select(c => c.CreatedAt).ToListAsync();
            var timezone = _jwtToken.ExtractTimezone();
            var (localStart, localEnd) = (_timezoneHelper.ConvertToLocalTime(start, timezone), _timezoneHelper.ConvertToLocalTime(end, timezone));
            var explicitRange = dto.StartDate != null && dto.EndDate != null;
            var categories = explicitRange
                ? _analyticsSharedRepo.GenerateCategoriesByDateRange(localStart, localEnd)
                : dto.FilterBy != null
                    ? _analyticsSharedRepo.GenerateCategoriesByFilter(dto.FilterBy.Value, localStart, localEnd)
                    : new List<string>();
            var labels = createdAt.Select(c => _analyticsSharedRepo.FormatDateForGrouping(_timezoneHelper.ConvertToLocalTime(c, timezone),
                explicitRange ? null : dto.FilterBy, (localEnd - localStart).TotalDays)).ToList();
            return new { categories, contacts = categories.Select(category => labels.Count(l => l == category)).ToList() };
        });

        private async Task<IQueryable<Contact>> VisibleContacts()
        {
            var (authUserId, parentId, visibility, teamIds) = await GetScope();
            var contacts = _dbContext.Contacts.AsNoTracking().Where(c => !c.IsDeleted);
            return visibility switch
            {
                VisibilityLevel.All => contacts.Where(c => c.UserId == parentId),
                VisibilityLevel.Team => contacts.Where(c => c.ContactTeams.Any(ct => teamIds.Contains(ct.TeamId)) || c.ContactUsers.Any(cu => cu.UserId == authUserId)),
                _ => contacts.Where(c => c.ContactUsers.Any(cu => cu.UserId == authUserId))
            };
        }
    }
}
