/*
 * Describes one scheduled activity: a date with optional start, end and reminder times, a repeat
 * rule, a priority and expected and actual outcome texts. It has optional links to a user, deal,
 * organization, contact, status and type. Assigned users and teams, notes, attachments, named
 * tasks and log entries hang off it as collections of child rows, each pointing back through its
 * own ActivityId.
 */
using syreren.Utils.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class Activity : BaseModel, Utils.Helper.TimezoneHelpers.ITimezoneAware
    {
        /// <summary>
        /// Set from the UTC clock when the object is constructed, so an Activity built without a
        /// Date carries its creation instant rather than a chosen day.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.UtcNow;
        public TimeOnly? StartTime { get; set; }
        public TimeOnly? EndTime { get; set; }
        public string? Name { get; set; }
        public ActivityRepeat? RepeatType { get; set; }
        public DateTime? RepeatUntil { get; set; }
        public int? ReminderType { get; set; }
        public TimeOnly? ReminderTime { get; set; }
        public string? Description { get; set; }
        public ActivityPriority? Priority { get; set; }
        public string? ExpectedOutcome { get; set; }
        public string? ActualOutcome { get; set; }
        public Guid? GroupId { get; set; }
        public bool IsDeleted { get; set; } = false;
        /// <summary>
        /// The attribute names the User navigation below as the one UserId feeds, so EF pairs the
        /// two explicitly.
        /// </summary>
        [ForeignKey("User")]
        public Guid? UserId { get; set; }
        public User? User { get; set; }
        public Guid? DealId { get; set; }
        public Deal? Deal { get; set; }
        public Guid? OrganizationId { get; set; }
        public Organization? Organization { get; set; }
        public Guid? ContactId { get; set; }
        public Contact? Contact { get; set; }
        public Guid? ActivityStatusId { get; set; }
        public ActivityStatus? ActivityStatus { get; set; }
        public Guid? ActivityTypeId { get; set; }
        public ActivityType? ActivityType { get; set; }
        public ICollection<ActivityUser>? ActivityUsers { get; set; }
        public ICollection<ActivityTeam>? ActivityTeams { get; set; }
        public ICollection<Note>? Notes { get; set; }
        public ICollection<Attachment>? Attachments { get; set; }
        public ICollection<ActivityTask>? ActivityTasks { get; set; }
        public ICollection<ActivityLog>? ActivityLogs { get; set; }
    }
}
