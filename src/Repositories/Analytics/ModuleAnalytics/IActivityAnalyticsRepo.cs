/*
 * Declares four asynchronous activity analytics queries, each taking a ModuleAnalyticsFilter and
 * answering with a ResponseType.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IActivityAnalyticsRepo
    {
        Task<ResponseType> GetActivitiesCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetActivitiesWithoutStatus(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetRecentActivities(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetMostActivitiesByUsers(ModuleAnalyticsFilter filter);
    }
}
