/*
 * Read model for one activity tied to a deal, with the user's name, a date, optional start and end
 * times, and a priority.
 */
using syreren.Utils.Enums;
using System;

namespace syreren.DTO
{
    public class GetActivityDto
    {
        public Guid Id { get; set; }
        public Guid DealId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Typed as object, as are AssignedTo and ActivityStatus, so any shape can be placed here
        /// and is serialized as-is.
        /// </summary>
        public object ActivityType { get; set; }
        public object? AssignedTo { get; set; }
        public string Name { get; set; }
        public string? Description { get; set; }
        public string? Priority { get; set; }
        public string? ExpectedOutCome { get; set; }
        public DateTime Date { get; set; }
        public TimeOnly? StartTime { get; set; }
        public TimeOnly? EndTime { get; set; }
        public object? ActivityStatus { get; set; }
    }
}
