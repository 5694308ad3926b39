/*
 * Links a user to a license with a purchase date, which is DateTime.MinValue when left unset.
 */
namespace syreren.Models
{
    public class AssignLicense : BaseModel
    {
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public Guid LicenseId { get; set; }
        public License? License { get; set; }
        public DateTime PurchasedDate { get; set; }
    }
}
