/*
 * Carries a file URL with its DocTypeEnum type, required pipeline and board ids, user and team id
 * lists, a user id and a completion flag.
 */
using syreren.Utils.Enums;

namespace syreren.Models
{
    public class DealRecord : BaseModel
    {
        public Guid PipelineId { get; set; }
        public Guid BoardId { get; set; }
        public string? FileUrl { get; set; }
        public DocTypeEnum FileExtension { get; set; }
        public List<Guid> UserIds { get; set; }
        public List<Guid> TeamIds { get; set; }
        public bool IsCompleted { get; set; }
        public Guid UserId { get; set; }
    }
}
