namespace syreren.Models
{
    public class Team : BaseModel
    {
        public string Name { get; set; }
        public Guid? UserId { get; set; }
        public User? User { get; set; }
        public ICollection<ActivityTeam>? ActivityTeams { get; set; }
        public ICollection<ContactTeam>? ContactTeams { get; set; }
        public ICollection<DealTeam>? DealTeams { get; set; }
        public ICollection<EmailTeam>? EmailTeams { get; set; }
        public ICollection<EmailTemplateTeam>? EmailTemplateTeams { get; set; }
        public ICollection<NoteTemplateTeam>? NoteTemplateTeams { get; set; }
        public ICollection<PipelineTeam>? PipelineTeams { get; set; }
        public ICollection<UserTeam>? UserTeams { get; set; }
    }
}
