namespace syreren.DTO
{
    /// <summary>
    /// One activity in a status column, with its dates and times already formatted for the user.
    /// </summary>
    public class ActivitiesStatusDto
    {
        public Guid Id { get; set; }
        public string UserName { get; set; }
        public string Name { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string Outcome { get; set; }
        public string ActualOutcome { get; set; }
        public string Description { get; set; }
        public ActivityTypeDto ActivityType { get; set; }
        public string Priority { get; set; }
        public string ClosingDate { get; set; }
        public string CreatedAt { get; set; }
        public string UpdatedAt { get; set; }
        public StatusDto Status { get; set; }
    }

    public class ActivityTypeDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class StatusDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public string Type { get; set; }
    }

    public class ActivityUserTeamDto
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
