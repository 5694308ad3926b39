/*
 * Names a group of email templates belonging to one user, reached back through EmailTemplates.
 */
using syreren.Utils.Enums;

namespace syreren.Models
{
    public class EmailTemplateCategory : BaseModel
    {
        public string Name { get; set; }
        public Guid UserId { get; set; }
        public User User { get; set; }
        public ICollection<EmailTemplate> EmailTemplates { get; set; }
    }
}
