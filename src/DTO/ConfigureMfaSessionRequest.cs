/*
 * MFA session request: a timeout type and a timeout value sent as a string.
 */
using syreren.Utils.Enums;

namespace syreren.DTO
{
    public class ConfigureMfaSessionRequest
    {
        public TimeoutTypeEnum TimeoutType { get; set; }
        public string Timeout { get; set; }
    }
}
