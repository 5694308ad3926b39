namespace syreren.Models
{
    public class OrganizationRecord : BaseModel
    {
        public int FileExtension { get; set; }
        public string? FileUrl { get; set; }
        public bool IsCompleted { get; set; }
        public string? TeamIds { get; set; }
        public Guid UserId { get; set; }
        public string? UserIds { get; set; }
    }
}
