namespace syreren.Models
{
    /// <summary>
    /// One user's own settings for a pipeline: pinned or not, and its place in that user's list.
    /// </summary>
    public class UserPipelineSettings : BaseModel
    {
        public Guid UserId { get; set; }
        public Guid PipelineId { get; set; }
        public bool IsPin { get; set; }
        public int? Index { get; set; }
        public User? User { get; set; }
        public Pipeline? Pipeline { get; set; }
    }
}
