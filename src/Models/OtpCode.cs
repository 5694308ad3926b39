/*
 * Holds a user's one-time code with its target and type. CreatedAt defaults to the current UTC
 * time, the caller must set ExpiresAt, and MarkAsUsed only flips IsUsed.
 */
using System.ComponentModel.DataAnnotations;
using syreren.Utils.Enums;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class OtpCode
    {
        [Key]
        public Guid Id { get; set; } = Guid.NewGuid();

        [Required]
        public string Code { get; set; } = string.Empty;

        /// <summary>
        /// Enum values sit in varchar(100) columns.
        /// </summary>
        [Column(TypeName = "varchar(100)")]
        public OtpTargetType Target { get; set; }

        [Column(TypeName = "varchar(100)")]
        public OtpType Type { get; set; }

        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// Compared with DateTime.UtcNow, so it must be in UTC; left at its default, the code is
        /// already expired.
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        public bool IsUsed { get; set; } = false;

        [Required]
        public Guid UserId { get; set; }
        [ForeignKey("UserId")]
        public User User { get; set; }

        public DateTime? UpdatedAt { get; set; }

        public void MarkAsUsed() => IsUsed = true;
        /// <summary>
        /// Ignores IsUsed, and a code still counts as valid at the exact ExpiresAt instant.
        /// </summary>
        public bool IsExpired() => DateTime.UtcNow > ExpiresAt;
    }
}
