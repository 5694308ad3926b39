using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics.ModuleAnalytics
{
    public interface IEmailAnalyticRepo
    {
        Task<ResponseType> GetEmailAccountsAsync();
        Task<ResponseType> GetEmailCountAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> GetOpenedClosedGraphDataAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> GetRespondedNotRespondedAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> GetTopEmailAnalysisAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> GetAllEmailCountsAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> EmailAccountCounterAsync(CounterEmailAnalyticDto dto);
        Task<ResponseType> GetEmailInteractionsAsync(EmailAnalyticDto dto);
        Task<ResponseType> GetReports();
        Task<ResponseType> GenerateEmailReportAsync(GenerateEmailAnalyticReportDto dto);
        Task<ResponseType> DownloadGeneratedEmailReportAsync(Guid id);
    }
}
