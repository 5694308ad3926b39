namespace syreren.Models
{
    public class UserSetting : BaseModel
    {
        public string? Currency { get; set; }
        public string? DateFormat { get; set; }
        public int NotRespondedHours { get; set; }
        public string? TimeFormat { get; set; }
        public string TimeZone { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
