namespace syreren.Responses.emails
{
    public class EmailAnalyticAccountListResponse
    {
        public Guid Id { get; set; }
        public string Address { get; set; }
        public string Type { get; set; }
    }

    public class EmailInteractionResponse
    {
        public Guid Id { get; set; }
        public string EmailAddress { get; set; }
        public string SentEmailCount { get; set; }
        public string ReceivedEmailCount { get; set; }
        public string TotalEmailCount { get; set; }
        public string ClosedEmailCount { get; set; }
        public string OpenEmailCount { get; set; }
        public string EmailResponseTime { get; set; }
    }
}
