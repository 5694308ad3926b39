namespace syreren.Models
{
    public class NoteTemplate : BaseModel
    {
        public int AccessType { get; set; }
        public Guid CategoryId { get; set; }
        public string Name { get; set; }
        public string Note { get; set; }
        public Guid UserId { get; set; }
        public NoteCategory? Category { get; set; }
        public User? User { get; set; }
        public ICollection<NoteTemplateTeam>? NoteTemplateTeams { get; set; }
    }
}
