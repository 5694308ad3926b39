/*
 * Request bodies for creating and editing a role. Each carries the role name and a list of
 * per-app-module permission flags, which RoleRepo.AddRole and EditRole turn into Permission rows.
 */
using syreren.Utils.Enums.RoleEnums;
using System.ComponentModel.DataAnnotations;

namespace syreren.DTO.Global.SettingDto.RoleDtos
{
    public class RoleDto
    {
        [Required]
        public string Name { get; set; }

        public List<AppmoduleList> Appmodulelists { get; set; }


    }

    public class AppmoduleList{
        public Guid AppModuleId { get; set; }


        public bool ISView { get; set; } = false;

        public bool? ISCloned { get; set; } = false;

        public bool ISCreate { get; set; } = false;

        public bool ISUpdate { get; set; } = false;

        public bool ISDelete { get; set; } = false;

        /// <summary>
        /// Left null, AddRole and EditRole store VisibilityLevel.All.
        /// </summary>
        public VisibilityLevel? VisibilityLevel { get; set; } 
    }

    public class EditRoleDto
    {
        [Required]
        public Guid Id { get; set; }

        [Required]
        public string Name { get; set; }

        public List<EditAppmoduleList> Appmodulelists { get; set; }
    }

    public class EditAppmoduleList
    {
        /// <summary>
        /// EditRole matches this against a stored permission's AppModuleId, not the permission's
        /// own Id, and skips any item with no match.
        /// </summary>
        public Guid Id { get; set; }

        public bool ISView { get; set; } = false;

        public bool? IsCloned { get; set; } = false;
        
        /// <summary>
        /// EditRole saves a null flag as false.
        /// </summary>
        public bool? ISCreate { get; set; } = false;

        public bool? ISUpdate { get; set; } = false;

        public bool? ISDelete { get; set; } = false;

        public VisibilityLevel? VisibilityLevel { get; set; } 
    }
}
