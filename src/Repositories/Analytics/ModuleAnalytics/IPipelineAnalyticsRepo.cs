using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IPipelineAnalyticsRepo
    {
        Task<ResponseType> GetPipelinesWithDealsCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetPipelinesWithoutDeal(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetTop5PipelinesByWonDeals(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetTop5PipelinesByLostDeals(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetTop5PipelinesWithHighestRevenue(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetPipelinesConnectedWithUsersTeams(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetPipelineValues(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetPipelineOverview(ModuleAnalyticsFilter filter);
    }
}
