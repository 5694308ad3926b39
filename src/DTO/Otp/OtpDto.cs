/*
 * Two request shapes share a target type and an OTP type; only the verify request adds the code.
 */
namespace syreren.DTO.Otp
{
    public class SendOtpRequest
    {
        public Utils.Enums.OtpTargetType TargetType { get; set; }
        public Utils.Enums.OtpType OtpType { get; set; }
    }

    public class VerifyOtpRequest
    {
        public Utils.Enums.OtpTargetType TargetType { get; set; }
        public Utils.Enums.OtpType OtpType { get; set; }
        /// <summary>
        /// Defaults to empty, never null.
        /// </summary>
        public string OtpCode { get; set; } = string.Empty;
    }
}
