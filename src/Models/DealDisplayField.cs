/*
 * A per-user display setting for a deal field; unlike the contact version, IsDisplayed here
 * defaults to false.
 */
namespace syreren.Models
{
    public class DealDisplayField : BaseModel
    {
        public string? Name { get; set; }
        public bool IsDisplayed { get; set; }
        public bool IsCustomField { get; set; }
        public int Index { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
