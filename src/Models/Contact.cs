/*
 * A person record with a required first name and an optional last name, email, phone and title. It
 * is owned by a user and can be tied to an organization. Deals, logs, attachments, activities,
 * custom field values, teams and users attach through collections, several of them link rows.
 */
using syreren.Utils.Helper.TimezoneHelpers;
using System.ComponentModel.DataAnnotations;

namespace syreren.Models
{
    public class Contact : BaseModel, ITimezoneAware
    {
        [Required]
        public string FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Email { get; set; }
        public string? Phone { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// New contacts get this country code unless one is given; IsActive starts false.
        /// </summary>
        public string CountryCode { get; set; } = "US-1";
        public bool IsActive { get; set; } = false;
        public bool IsDeleted { get; set; } = false;
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public Guid? OrganizationId { get; set; }
        public Organization? Organization { get; set; }

        public ICollection<ContactDeal>? ContactDeals { get; set; }
        public ICollection<ContactLog>? ContactLogs { get; set; }
        public ICollection<Attachment>? Attachments { get; set; }
        public ICollection<Activity>? Activities { get; set; }
        public ICollection<ContactCustomField>? ContactCustomFields { get; set; }
        /// <summary>
        /// Initialized with null!, so this collection of other contacts is null until loaded or
        /// assigned.
        /// </summary>
        public ICollection<Contact> ContactEmails { get; set; } = null!;
        public ICollection<ContactTeam>? ContactTeams { get; set; }
        public ICollection<ContactUser>? ContactUsers { get; set; }

    }
}
