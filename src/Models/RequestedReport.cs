namespace syreren.Models
{
    public class RequestedReport : BaseModel
    {
        public DateTime FromDate { get; set; }
        public bool IsReportGenerated { get; set; }
        public string? SelectedAccounts { get; set; }
        public string? SelectedFilters { get; set; }
        public DateTime ToDate { get; set; }
        public Guid? UserId { get; set; }
        public User? User { get; set; }
        public ICollection<EmailReport>? Reports { get; set; }
    }
}
