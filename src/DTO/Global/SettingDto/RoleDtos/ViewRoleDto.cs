/*
 * Response shapes for the role listing built by RoleRepo.GetRolePermission. A role holds named
 * categories, and each category holds the permissions whose app modules belong to it.
 */
using System.ComponentModel.DataAnnotations.Schema;
using syreren.Models;
using syreren.Utils.Enums.RoleEnums;

namespace syreren.DTO.Global.SettingDto.RoleDtos
{
    public class ViewRoleDTO
    {
        public Guid RoleId { get; set; }
        public string RoleName { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime UpdatedAt { get; set; }
        
        /// <summary>
        /// GetRolePermission copies this from the role after the role's dates are converted with
        /// the caller's timezone and formats. [NotMapped] keeps EF Core from treating it as a
        /// column.
        /// </summary>
        [NotMapped]
        public string? FormattedCreatedAt { get; set; }

        [NotMapped]
        public string? FormattedUpdatedAt { get; set; }

        public List<ViewPermissionCategoryDTO> PermissionsCategory { get; set; }
    }

    public class ViewPermissionCategoryDTO
    {
        public string CategoryName { get; set; }
        public List<ViewPermissionDTO>? Permissions { get; set; }
    }

    public class ViewPermissionDTO
    {
        public Guid Id { get; set; }
        public Guid AppModuleId { get; set; }
        public string AppModuleName { get; set; }
        public bool IsView { get; set; }
        /// <summary>
        /// Null here means the flag does not apply to that module, as GetRolePermission decides per
        /// module name.
        /// </summary>
        public bool? IsCreate { get; set; }
        public bool? IsUpdate { get; set; }
        public bool? IsDelete { get; set; }
        public string VisibilityLevel { get; set; }
        public bool? IsCloned { get; set; } 
    }

}
