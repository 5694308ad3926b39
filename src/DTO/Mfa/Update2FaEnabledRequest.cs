/*
 * One two-factor flag paired with a list of user ids, empty by default.
 */
namespace syreren.DTO.Mfa
{
    public class Update2FaEnabledRequest
    {
        public bool Is2FaEnabled { get; set; }
        public List<Guid> UserIdList { get; set; } = new List<Guid>();
    }
}
