/*
 * Carries a file URL with its DocTypeEnum type, user and team id lists, optional pipeline, deal
 * and status ids, required parent and activity type ids, and a completion flag.
 */
using syreren.Utils.Enums;

namespace syreren.Models
{
    public class ActivityRecord : BaseModel
    {
        public Guid? PipelineId { get; set; }
        public Guid? DealId { get; set; }
        public Guid ParentId { get; set; }
        public Guid ActivityTypeId { get; set; }
        public Guid? ActivityStatusId { get; set; }
        public string? FileUrl { get; set; }
        public DocTypeEnum FileExtension { get; set; }
        /// <summary>
        /// Both id lists have no initializer and stay null until set.
        /// </summary>
        public List<Guid> UserIds { get; set; }
        public List<Guid> TeamIds { get; set; }
        public bool IsCompleted { get; set; }
        public Guid UserId { get; set; }
    }
}
