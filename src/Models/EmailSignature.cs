/*
 * Stores a named signature body, optionally tied to one Email by a nullable id.
 */
namespace syreren.Models
{
    public class EmailSignature : BaseModel
    { 
        public string? Name { get; set; }
        public string? Body { get; set; }
        public Guid? EmailId { get; set; }
        public Email? Email { get; set; }
    }
}
