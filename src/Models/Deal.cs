/*
 * A named deal placed on a board and owned by a user, with an optional amount, closing date,
 * description, organization and deal type. It also keeps the board it was moved from, which is why
 * Board carries both Deals and MovedDeals. Products, teams, users, contacts, activities, custom
 * field values, tags, logs, reasons, notes, attachments and email links attach as collections.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Models
{
    public class Deal : BaseModel, ITimezoneAware
    {
        /// <summary>
        /// Name is enforced twice: validation requires it and caps it at 250 characters, and the
        /// required keyword makes every object initializer set it.
        /// </summary>
        [Required]
        [StringLength(250)]
        public required string Name { get; set; }
        [Required]
        public Guid BoardId { get; set; }
        /// <summary>
        /// The required keyword makes every object initializer set UserId.
        /// </summary>
        [Required]
        public required Guid UserId { get; set; }
        public double? Amount { get; set; }
        public bool IsDeleted { get; set; } = false;
        /// <summary>
        /// Not nullable, so an unset ClosingDate is DateTime.MinValue.
        /// </summary>
        public DateTime ClosingDate { get; set; }
        [StringLength(5000)]
        public string Description { get; set; } = string.Empty;
        public int Index { get; set; }
        public Guid? OrganizationId { get; set; }
        [ForeignKey("OrganizationId")]
        public Organization? Organization { get; set; }
        public Guid? MovedFromId { get; set; }
        [ForeignKey("MovedFromId"), InverseProperty("MovedDeals")]
        public Board? MovedFrom { get; set; }
        /// <summary>
        /// The explicit foreign keys and inverse properties keep EF from confusing the two Board navigations.
        /// </summary>
        [ForeignKey("BoardId"), InverseProperty("Deals")]
        public Board? Board { get; set; }
        public Guid? DealTypeId { get; set; }
        [ForeignKey("DealTypeId")]
        public DealType? DealType { get; set; }
         
        public User? User { get; set; }

        public ICollection<Note>? Notes { get; set; }
        public ICollection<Attachment>? Attachments { get; set; }
        public ICollection<DealProduct>? DealProducts { get; set; }
        public ICollection<DealTeam>? DealTeams { get; set; }
        public ICollection<DealUser>? DealUsers { get; set; }
        public ICollection<ContactDeal>? ContactDeals { get; set; }
        public ICollection<Activity>? Activities { get; set; }
        public ICollection<DealCustomField>? DealCustomFields { get; set; }
        public ICollection<DealTag>? DealTags { get; set; }
        public ICollection<DealLog>? DealLogs { get; set; }
        public ICollection<DealReason>? DealReasons { get; set; }
        public ICollection<EmailMessage>? EmailMessages { get; set; }
        public ICollection<Email>? DealEmails { get; set; }

    }
}
