using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IProductAnalyticsRepo
    {
        Task<ResponseType> GetProductsCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetActiveInActiveCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetTopUsersProduct(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetRecentProducts(ModuleAnalyticsFilter filter);
    }
}
