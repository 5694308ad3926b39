namespace syreren.Models
{
    public class OrganizationDisplayField : BaseModel
    {
        public int Index { get; set; }
        public bool IsCustomField { get; set; }
        public bool IsDisplayed { get; set; }
        public string Name { get; set; }
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
