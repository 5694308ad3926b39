/*
 * Describes a saved subject and body owned by one user and filed under one category. It carries an
 * access type, team links through EmailTemplateTeams and per-user settings.
 */
namespace syreren.Models
{
    using syreren.Utils.Enums;
    using syreren.Utils.Helper.TimezoneHelpers;

    public class EmailTemplate : BaseModel, ITimezoneAware
    {
        public string Name { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        public Guid UserId { get; set; }
        public User User { get; set; }

        /// <summary>
        /// Position of the template, while UserEmailTemplateSettings keeps its own nullable Index
        /// for each user.
        /// </summary>
        public int Index { get; set; }

        public Guid EmailTemplateCategoryId { get; set; }
        public EmailTemplateCategory EmailTemplateCategory { get; set; }

        public EmailAccessType AccessType { get; set; }

        public ICollection<EmailTemplateTeam> EmailTemplateTeams { get; set; }

        public ICollection<UserEmailTemplateSettings> UserEmailTemplateSettings { get; set; }
    }
}
