/*
 * Per-user row for one note template, linked by NoteTemplateId, holding an optional Index.
 */
namespace syreren.Models
{
    public class UserNoteTemplateSettings: BaseModel
    {
        public Guid UserId { get; set; } 
        public Guid NoteTemplateId { get; set; } 
        public int? Index { get; set; }

        public User User { get; set; }
        public NoteTemplate NoteTemplate { get; set; }
    }
}
