namespace syreren.Models
{
    public class Permission : BaseModel
    {
        public Guid AppModuleId { get; set; }
        public bool IsCloned { get; set; }
        public bool IsCreate { get; set; }
        public bool IsDelete { get; set; }
        public bool IsUpdate { get; set; }
        public bool IsView { get; set; }
        public Guid RoleId { get; set; }
        public syreren.Utils.Enums.RoleEnums.VisibilityLevel? VisibilityLevel { get; set; }
        public AppModule? AppModule { get; set; }
        public Role? Role { get; set; }
    }
}
