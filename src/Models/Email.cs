/*
 * Holds one user's mail account settings: SMTP and IMAP servers and ports with an SSL flag, the
 * address and password, and token, code and expiry strings. Messages, closed-message records,
 * teams and labels hang off it as collections, and it has one signature.
 */
using syreren.Utils.Enums;
using System.ComponentModel.DataAnnotations;

namespace syreren.Models
{
    public class Email : BaseModel
    {
        public string SMTPServer { get; set; }
        public int SMTPPort { get; set; }
        public string IMAPServer { get; set; }
        public int IMAPPort { get; set; }
        public bool UseSSL { get; set; } = true;

        /// <summary>
        /// StringLength caps each of these strings, and all of them start empty rather than null.
        /// </summary>
        [StringLength(100)]
        public string EmailServiceProvider { get; set; } = string.Empty;
        [StringLength(5000)]
        public string AccessToken { get; set; } = string.Empty;
        /// <summary>
        /// Expiry values are stored as text, not DateTime, so comparing them needs parsing.
        /// </summary>
        [StringLength(50)]
        public string TokenExpiresOn { get; set; } = string.Empty;
        [StringLength(2000)]
        public string AuthorizationCode { get; set; } = string.Empty;
        [StringLength(3000)]
        public string RefreshToken { get; set; } = string.Empty;
        [StringLength(50)]
        public string RefreshTokenExpiresOn { get; set; } = string.Empty;
        [StringLength(100)]
        public string ExtExpiresOn { get; set; } = string.Empty;
        [StringLength(5000)]
        public string IdToken { get; set; } = string.Empty;
        public Guid UserId { get; set; }
        public User? User { get; set; }
        public string UserEmail { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Nullable but starts false, so null appears only when set explicitly.
        /// </summary>
        public bool? IsConnected { get; set; } = false;
        public EmailAccessType AccessType { get; set; } 
        public bool IsDeliveryReceipt { get; set; }
        public bool IsReadReceipt { get; set; }
        public ICollection<EmailMessage>? Messages { get; set; }
        public ICollection<ClosedMessage>? ClosedMessages { get; set; }
        public EmailSignature? EmailSignature { get; set; }
        public ICollection<EmailTeam>? EmailTeams { get; set; }
        public ICollection<Label>? Labels { get; set; }
    }
}
