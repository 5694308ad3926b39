using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IOrganizationAnalyticsRepo
    {
        Task<ResponseType> GetOrganizationsCount(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetRecentCreatedOrganizations(ModuleAnalyticsFilter filter);
        Task<ResponseType> GetOrganizationAnalysis(ModuleAnalyticsFilter filter);
    }
}
