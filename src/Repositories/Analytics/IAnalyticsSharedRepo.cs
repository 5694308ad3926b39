using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Utils.Enums.Analytics;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.Analytics
{
    /// <summary>
    /// Combines date-period helpers with dropdown lookups shared by the module analytics
    /// repositories. The signatures allow a null filterBy and a zero previous value, so
    /// implementations must define results for both.
    /// </summary>
    public interface IAnalyticsSharedRepo
    {
        /// <summary>
        /// Gets filtered date ranges for current and previous periods based on the filter type
        /// </summary>
        /// <param name="filterBy">The filter type</param>
        /// <returns>Tuple containing current start, current end, previous start, and previous end dates</returns>
        (DateTime currentStart, DateTime currentEnd, DateTime previousStart, DateTime previousEnd) GetFilteredDates(AnalyticsFilterBy? filterBy);

        /// <summary>
        /// Gets previous period dates for comparison
        /// </summary>
        /// <param name="currentStartDate">Current period start date</param>
        /// <param name="currentEndDate">Current period end date</param>
        /// <returns>Tuple containing previous start and end dates</returns>
        (DateTime previousStart, DateTime previousEnd) GetPreviousPeriod(DateTime currentStartDate, DateTime currentEndDate);

        /// <summary>
        /// Generates categories for charts based on filter type
        /// </summary>
        /// <param name="filterBy">The filter type</param>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>List of category strings for charts</returns>
        List<string> GenerateCategoriesByFilter(AnalyticsFilterBy filterBy, DateTime startDate, DateTime endDate);

        /// <summary>
        /// Generates date categories for a date range
        /// </summary>
        /// <param name="startDate">Start date</param>
        /// <param name="endDate">End date</param>
        /// <returns>List of date category strings</returns>
        List<string> GenerateCategoriesByDateRange(DateTime startDate, DateTime endDate);

        /// <summary>
        /// Formats a date for display based on the filter type
        /// </summary>
        /// <param name="date">The date to format</param>
        /// <param name="filterBy">The filter type</param>
        /// <param name="duration">Duration if applicable</param>
        /// <returns>Formatted string representation of the date</returns>
        string FormatDateForGrouping(DateTime date, AnalyticsFilterBy? filterBy, double? duration);

        /// <summary>
        /// Calculates percentage progress between current and previous values
        /// </summary>
        /// <param name="current">Current value</param>
        /// <param name="previous">Previous value</param>
        /// <returns>Percentage progress as a double</returns>
        double CalculateProgressPercentage(int current, int previous);
        /// <summary>
        /// Dropdown sources; of these, only GetPipelinesDDL takes a filter.
        /// </summary>
        Task<ResponseType> GetActivityStatusDDL();
        Task<ResponseType> GetPipelinesDDL(ModuleAnalyticsFilter filter);
        /// <summary>
        /// Takes no filter argument.
        /// </summary>
        Task<ResponseType> GetUsers();
        Task<ResponseType> GetTeams();
    }
}
