/*
 * Carries a user's id, name, designation and two-factor status as one flat list entry.
 */
using syreren.Utils.Enums;

namespace syreren.DTO.Global.SettingDto.TeamDtos
{
    public class UserListSimpleResponse
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string? Designation { get; set; }
        public bool Is2FaEnabled { get; set; }
    }
}
