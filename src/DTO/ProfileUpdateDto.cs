/*
 * Profile update bodies: a password, an OTP, or an OTP with an email. Every field is [Required],
 * so a null, empty or whitespace string fails validation.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO
{
    public class ProfileEmailPasswordUpdateDto
    {
        [Required]
        public string Password { get; set; }
    }

    public class ProfileEmailOtpUpdateDto
    {
        [Required]
        public string Otp { get; set; }
    }

    public class ProfileUpdateDto
    {
        [Required]
        public string Otp { get; set; }
        [Required]
        public string Email { get; set; }
    }
}
