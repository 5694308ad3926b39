/*
 * Join row linking one Email to one Team, each by id and reference.
 */
namespace syreren.Models
{
    public class EmailTeam : BaseModel
    {
        public Guid EmailId { get; set; }
        public Email Email { get; set; }
        public Guid TeamId { get; set; }
        public Team Team { get; set; }
    }
}
