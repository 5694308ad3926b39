/*
 * Declares two asynchronous contact analytics queries that take a ModuleAnalyticsFilter, here
 * named dto, and return ResponseType.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IContactAnalyticsRepo
    {
        Task<ResponseType> GetContactCounts(ModuleAnalyticsFilter dto);
        Task<ResponseType> GetContactsAnalysis(ModuleAnalyticsFilter dto);
    }
}
