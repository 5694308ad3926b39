/*
 * Logout timeout request: a timeout type plus an hour and a minute, both sent as strings.
 */
using syreren.Utils.Enums;

namespace syreren.DTO
{
    public class ConfigureLogoutSessionRequest
    {
        public LogoutTimeoutTypeEnum LogoutTimeoutType { get; set; }
        public string Hour { get; set; }
        public string Minute { get; set; }
    }
}
