/*
 * A per-user display setting for a contact field, with an Index and a custom-field flag;
 * IsDisplayed defaults to true.
 */
namespace syreren.Models
{
    public class ContactDisplayField : BaseModel
    {
        public string? Name { get; set; }
        public bool IsDisplayed { get; set; } = true;
        public bool IsCustomField { get; set; }
        public int Index { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
