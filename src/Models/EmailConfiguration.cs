/*
 * Stores one user's mail login with IMAP and SMTP server names and ports, all marked Required;
 * UseSSL starts true.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.Models
{
    public class EmailConfiguration : BaseModel
    {
        [Required]
        public string Email { get; set; }
        [Required] 
        public string Password { get; set; }
        [Required]
        public string IMAPServer { get; set; }
        [Required]
        public int IMAPPort { get; set; }
        [Required]
        public string SMTPServer { get; set; }
        [Required]
        public int SMTPPort { get; set; }
        [Required]
        public bool UseSSL { get; set; } = true;
        public Guid UserId { get; set; }
        public User? User { get; set; }
    }
}
