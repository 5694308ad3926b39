namespace syreren.DTO.Imports
{
    /// <summary>
    /// One row of an activities import file; the csv header names are the property names.
    /// </summary>
    public class ActivityRecordDto
    {
        public string ActivityName { get; set; }
        public string? ActivityDueDate { get; set; }
        public bool ActivityIsSetTimeAndDuration { get; set; }
        public bool ActivityIsRepeat { get; set; }
        public bool ActivityIsReminder { get; set; }
        public string? ActivityStartTime { get; set; }
        public string? ActivityEndTime { get; set; }
        public string? ActivityRepeatInterval { get; set; }
        public string? ActivityRepeatUntil { get; set; }
        public string? ActivityReminderOnDueDate { get; set; }
        public string? ActivityReminderOnTime { get; set; }
        public string? ActivityPriority { get; set; }
        public string? ActivityExpectedOutcome { get; set; }
        public string? ActivityActualOutcome { get; set; }
        public string? ActivityDescription { get; set; }
    }
}
