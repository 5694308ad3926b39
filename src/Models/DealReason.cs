/*
 * Ties a deal to a required reason and an optional reason remark.
 */
namespace syreren.Models
{
    public class DealReason : BaseModel
    {
        public Guid ReasonId { get; set; }
        public Reason? Reason { get; set; } = null!;
        public Guid? ReasonRemarkId { get; set; }
        public ReasonRemark? ReasonRemark { get; set; }
        public Guid DealId { get; set; }
        public Deal? Deal { get; set; }
    }
}
