/*
 * Declares seven asynchronous deal analytics queries, each taking a ModuleAnalyticsFilter and
 * returning a ResponseType.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IDealAnalyticsRepo
    {
        Task<ResponseType> GetDealsActivtiesCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetRevenueByUsers(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetUsersEngagedDeals(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetDealsByPipelines(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetDealsByStages(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetStageWisePipelineValue(ModuleAnalyticsFilter filter);
        /// <summary>
        /// Has the same name and signature as IActivityAnalyticsRepo.GetRecentActivities. One class
        /// implementing both interfaces gets a single method for both, unless one is implemented
        /// explicitly.
        /// </summary>
        Task<ResponseType> GetRecentActivities(ModuleAnalyticsFilter filter);
    }
}
