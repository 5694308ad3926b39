/*
 * A board within a pipeline that has an Index, a name and a colour. Its type defaults to Other.
 * Deals holds the deals whose BoardId points here. MovedDeals holds the deals whose MovedFromId
 * does, as Deal declares through InverseProperty.
 */
using syreren.Utils.Enums;
using syreren.Utils.Helper.TimezoneHelpers;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace syreren.Models
{
    public class Board : BaseModel, ITimezoneAware
    {
        [Required]
        public int Index { get; set; }
        [Required]
        public string Name { get; set; }
        public bool IsDeleted { get; set; } = false;
        [Required]
        public string Color { get; set; }
        [Column(TypeName = "varchar(100)")]
        public BoardType BoardType { get; set; } = BoardType.Other;
        public Guid PipelineId { get; set; }
        public Pipeline? Pipeline { get; set; }
        public List<Deal>? Deals { get; set; }
        public ICollection<Deal>? MovedDeals { get; set; }

    }
}
