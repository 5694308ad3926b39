using syreren.Utils.Enums.Analytics;

namespace syreren.DTO.Analytics.ModuleAnalytics.Email
{
    /// <summary>
    /// Period of an email analytic: StartDate and EndDate when both are given, else FilterBy.
    /// </summary>
    public class EmailAnalyticDto
    {
        public AnalyticsFilterBy FilterBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }

    /// <summary>
    /// The period, narrowed to one mailbox when AccountId is given.
    /// </summary>
    public class CounterEmailAnalyticDto : EmailAnalyticDto
    {
        public Guid? AccountId { get; set; }
    }

    /// <summary>
    /// The period of a generated report, which covers the caller's connected mailboxes.
    /// </summary>
    public class GenerateEmailAnalyticReportDto : EmailAnalyticDto
    {
    }
}
