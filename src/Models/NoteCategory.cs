namespace syreren.Models
{
    public class NoteCategory : BaseModel
    {
        public string Name { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public ICollection<NoteTemplate>? Templates { get; set; }
    }
}
