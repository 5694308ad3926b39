/*
 * Common base for the entities: a Guid key plus created and updated timestamps defaulting to UTC
 * construction time.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class BaseModel
    {
        [Key]
        public Guid Id { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
        public DateTime UpdatedAt { get; set; } = DateTime.UtcNow;

        /// <summary>
        /// NotMapped keeps both formatted strings out of the database, so they are lost on reload.
        /// </summary>
        [NotMapped]
        public string FormattedCreatedAt { get; set; }

        [NotMapped]
        public string FormattedUpdatedAt { get; set; }
    }
}
