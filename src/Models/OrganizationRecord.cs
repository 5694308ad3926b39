using syreren.Utils.Enums;

namespace syreren.Models
{
    public class OrganizationRecord : BaseModel
    {
        public DocTypeEnum FileExtension { get; set; }
        public string? FileUrl { get; set; }
        public bool IsCompleted { get; set; }
        public List<Guid> TeamIds { get; set; }
        public Guid UserId { get; set; }
        public List<Guid> UserIds { get; set; }
    }
}
