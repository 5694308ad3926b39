namespace syreren.DTO.Analytics.Module.Activity
{
    public class RecentActivityDto
    {
        public string? ActivityName { get; set; }
        public string Status { get; set; }
        public DateTime CreatedOn { get; set; }
    }
}
