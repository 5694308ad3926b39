namespace syreren.Models
{
    public class Label : BaseModel
    {
        public int? ChildFolderCount { get; set; }
        public string? ChildFolders { get; set; }
        public string? Color { get; set; }
        public string? DisplayName { get; set; }
        public Guid EmailId { get; set; }
        public bool? IsCustom { get; set; }
        public bool? IsHidden { get; set; }
        public string? Messages { get; set; }
        public string? ParentFolderId { get; set; }
        public string? SizeInBytes { get; set; }
        public int? TotalItemCount { get; set; }
        public int? UnreadItemCount { get; set; }
        public Email? Email { get; set; }
    }
}
