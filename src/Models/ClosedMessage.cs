/*
 * Records whether a message, identified by a message id of up to 5000 characters, is closed for
 * one Email row.
 */
using System.ComponentModel.DataAnnotations;

namespace syreren.Models
{
    public class ClosedMessage : BaseModel
    {
        [StringLength(5000)]
        public string? MessageId { get; set; }
        public bool IsClosed { get; set; }
        public Guid EmailId { get; set; }
        public Email? Email { get; set; }
    }
}
