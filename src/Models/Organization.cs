namespace syreren.Models
{
    public class Organization : BaseModel
    {
        public string? Address { get; set; }
        public string? CountryCode { get; set; }
        public Guid CreatedById { get; set; }
        public string? Description { get; set; }
        public string? Email { get; set; }
        public bool IsDeleted { get; set; }
        public string? Name { get; set; }
        public Guid? OrganizationId { get; set; }
        public string? PhoneNumber { get; set; }
        public Guid UserId { get; set; }
        public string? Website { get; set; }
        public User? CreatedBy { get; set; }
        public User? User { get; set; }
        public ICollection<Activity>? Activities { get; set; }
        public ICollection<Attachment>? Attachments { get; set; }
        public ICollection<Contact>? Contacts { get; set; }
        public ICollection<Note>? Notes { get; set; }
        public ICollection<Organization>? OrganizationEmails { get; set; }
        public ICollection<OrganizationCustomField>? OrganizationCustomFields { get; set; }
        public ICollection<OrganizationLog>? OrganizationLogs { get; set; }
        public ICollection<OrganizationTeam>? OrganizationTeams { get; set; }
        public ICollection<OrganizationUser>? OrganizationUsers { get; set; }
    }
}
