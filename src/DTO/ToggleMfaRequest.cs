/*
 * Single-flag body; an omitted IsMfa binds as false.
 */
namespace syreren.DTO
{
    public class ToggleMfaRequest
    {
        public bool IsMfa { get; set; }
    }
}
