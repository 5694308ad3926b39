/*
 * Records a token id against a user id string with the UTC time it was added. It does not derive
 * from BaseModel and makes its own Guid Id when constructed.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.Models
{
    public class BlacklistedToken
    {
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();
        [Required]
        public string TokenId { get; set; } = string.Empty;
        public DateTime BlacklistDate { get; set; } = DateTime.UtcNow;
        [Required]
        public string UserId { get; set; } = string.Empty;
    }
}
