/*
 * Carries a new email; [Required] rejects a null, empty or whitespace value.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO
{
    public class ProfileEmailUpdateDto
    {
        [Required]
        public string Email { get; set; }
    }
}
