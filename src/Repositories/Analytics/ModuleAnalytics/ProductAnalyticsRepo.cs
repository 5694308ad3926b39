using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    /// <summary>
    /// Products created in the period. The account's products are those under its UserId; below
    /// All visibility a user sees the products they or (with Team) their team mates created.
    /// </summary>
    public class ProductAnalyticsRepo : ModuleAnalyticsRepoBase, IProductAnalyticsRepo
    {
        public ProductAnalyticsRepo(DatabaseContext _dbContext, IJwtToken _jwtToken, ITimezoneHelper _timezoneHelper,
            IAnalyticsSharedRepo _analyticsSharedRepo) : base(_dbContext, _jwtToken, _timezoneHelper, _analyticsSharedRepo)
        {
        }

        public Task<ResponseType> GetProductsCount(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var products = await VisibleProducts();
            return await Counts(filter, (start, end) => CreatedIn(products, start, end),
                ("totalProducts", p => true),
                ("productsInDeals", p => p.DealProducts.Any()));
        });

        public Task<ResponseType> GetActiveInActiveCount(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var products = await VisibleProducts();
            var (active, inactive) = (ProductStatus.Active.ToString(), ProductStatus.Inactive.ToString());
            return await Counts(filter, (start, end) => CreatedIn(products, start, end),
                ("active", p => p.Status == active),
                ("inactive", p => p.Status == inactive));
        });

        /// <summary>
        /// The 10 users who created the most products in the period.
        /// </summary>
        public Task<ResponseType> GetTopUsersProduct(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            var users = await CreatedIn(await VisibleProducts(), start, end)
                .GroupBy(p => p.CreatedBy.Name)
                .Select(g => new { Name = g.Key, Products = g.Count() })
                .OrderByDescending(u => u.Products)
                .Take(10)
                .ToListAsync();
            var result = ByUsers(users.Select(u => u.Name).ToList());
            result["products"] = users.Select(u => u.Products).ToList();
            return result;
        });

        public Task<ResponseType> GetRecentProducts(ModuleAnalyticsFilter filter) => Fetch(async () =>
        {
            var (start, end, _, _) = GetPeriods(filter);
            return await CreatedIn(await VisibleProducts(), start, end)
                .OrderByDescending(p => p.CreatedAt)
                .Select(p => new { p.Id, p.Name, p.ProductId, p.Price, p.Status, Pipeline = p.Pipeline.Name, CreatedOn = p.CreatedAt })
                .ToListAsync();
        });

        private async Task<IQueryable<Product>> VisibleProducts()
        {
            var (authUserId, parentId, visibility, teamIds) = await GetScope();
            var products = _dbContext.Products.AsNoTracking().Where(p => !p.IsDeleted);
            var teamMates = _dbContext.UserTeams.Where(ut => teamIds.Contains(ut.TeamId)).Select(ut => ut.UserId);
            return visibility switch
            {
                VisibilityLevel.All => products.Where(p => p.UserId == parentId),
                VisibilityLevel.Team => products.Where(p => p.CreatedById == authUserId || teamMates.Contains(p.CreatedById)),
                _ => products.Where(p => p.CreatedById == authUserId)
            };
        }
    }
}
