using syreren.Utils.Enums.Analytics;

namespace syreren.DTO.Analytics.ModuleAnalytics
{
    /// <summary>
    /// Body of every module-analytics route: a preset period, or an explicit StartDate/EndDate pair
    /// that overrides it; statusId narrows the recent activities to one status.
    /// </summary>
    public class ModuleAnalyticsFilter
    {
        public AnalyticsFilterBy? FilterBy { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string? statusId { get; set; }
    }
}
