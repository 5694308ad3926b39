/*
 * Join row linking one EmailTemplate to one Team, each by id and reference.
 */
namespace syreren.Models
{
    public class EmailTemplateTeam : BaseModel
    {
        public Guid EmailTemplateId { get; set; }
        public EmailTemplate EmailTemplate { get; set; }
        public Guid TeamId { get; set; }
        public Team Team { get; set; }
    }
}
