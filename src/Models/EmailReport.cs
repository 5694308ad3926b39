/*
 * Holds one email report's counts and average response time, tied to a RequestedReport by
 * RequestedReportId. AccountEmail starts as an empty string rather than null.
 */
namespace syreren.Models
{
    public class EmailReport : BaseModel
    {
        public string SelectedAccounts { get; set; }
        /// <summary>
        /// Every count is stored as a string, so sums or comparisons need parsing first.
        /// </summary>
        public string TotalEmailCount { get; set; }
        public string SentEmailCount { get; set; }
        public string RepliedCount { get; set; }
        public string NotRepliedCount { get; set; }
        public string ReadCount { get; set; }
        public string UnreadCount { get; set; }
        public string ClosedCount { get; set; }
        public string OpenedCount { get; set; }
        public string NotRespondedCount { get; set; }
        public string RespondedCount { get; set; }
        public string AvgResponseTime { get; set; }
        public string AccountEmail { get; set; } = string.Empty;
        public Guid RequestedReportId { get; set; }
        public RequestedReport RequestedReport { get; set; }
    }
}
