namespace syreren.Models
{
    public class Pipeline : BaseModel
    {
        public bool IsDeleted { get; set; }
        public bool IsPin { get; set; }
        public int Index { get; set; }
        public string Name { get; set; }
        public Guid? ParentId { get; set; }
        public Guid? UserId { get; set; }
        public Pipeline? Parent { get; set; }
        public User? User { get; set; }
        public ICollection<Board>? Boards { get; set; }
        public ICollection<Pipeline>? Children { get; set; }
        public ICollection<PipelineTeam>? PipelineTeams { get; set; }
        public ICollection<PipelineUser>? PipelineUsers { get; set; }
        public ICollection<Product>? Products { get; set; }
        public ICollection<UserPipelineSettings>? UserPipelineSettings { get; set; }
    }
}
