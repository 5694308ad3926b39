/*
 * Reads and changes roles and their per-module permissions, and wraps each result in a
 * ResponseType with an HTTP-style status code and message. Every method except GetAppModule first
 * takes the caller's user id from the JWT and resolves it through ExtractParentId to a parent id,
 * and only roles whose UserId equals that parent are read or changed. AddRole, EditRole and
 * DeleteRole open a database transaction, save in steps inside it and commit at the end, rolling
 * back when an exception is caught. Exceptions thrown inside each try are returned as a 500
 * carrying a message rather than rethrown.
 */
using syreren.Configurations;
using syreren.DTO.Global.SettingDto.RoleDtos;
using syreren.Models;
using RoleEnums = syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.GlobalModulesRepo.SettingsRepo
{
    public class RoleRepo : IRoleRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly ILogger<RoleRepo> _logger;
        /// <summary>
        /// Supplies the caller's user id and the timezone, date format and time format read from
        /// the token.
        /// </summary>
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;

        public RoleRepo(ILogger<RoleRepo> logger, DatabaseContext dbContext, IJwtToken jwtToken,
            ITimezoneHelper timezoneHelper)
        {
            _dbContext = dbContext;
            _logger = logger;
            _jwt = jwtToken;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// Lists the parent's roles newest first, with each role's permissions grouped into fixed
        /// categories by app module id and with the flags that don't apply to a module set to null.
        /// Search then keeps only roles whose name contains it, ignoring case. The method returns
        /// 404 when no role remains.
        /// </summary>
        public async Task<ResponseType> GetRolePermission(string? Search)
        {
            var response = new ResponseType();
            try
            {

                // Roles belong to the parent id resolved from the caller, so every user that
                // resolves to the same parent sees the same roles.
                var loggedInUserId = _jwt.ExtractUserId();
                var _extractParentId = new ExtractParentId(_dbContext);
                Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);

                // Permissions and their AppModule are eagerly loaded because the projection below
                // reads permission.AppModule.Name for every permission.
                var roles = await _dbContext.Roles.AsNoTracking()
                    .Include(r => r.Permissions)
                    .ThenInclude(p => p.AppModule)
                    .Where(query => query.UserId == parentId)
                    .OrderByDescending(r => r.CreatedAt)
                    .ToListAsync();

                // Converts the loaded roles' dates using the caller's timezone and date and time
                // formats before the roles are copied into DTOs.
                roles.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());

                // Maps each category name to the app module ids it covers. Every role gets one
                // category entry per key here, even when the list of permissions is empty. A
                // permission whose AppModuleId appears under no key is left out of the response
                // entirely.
                var permissionCategories = new Dictionary<string, List<Guid>>
                {
                    {"Dashboard", new List<Guid>{ new Guid("BB69DC75-2C95-4227-A10C-3CD63326DFFC") }},
                    {"Contacts", new List<Guid>{ new Guid("76AE2ACB-BC65-49E2-A05C-A9093DBF4BC3") }},
                    {"Organizations", new List<Guid>{ new Guid("1097CA56-551F-4620-9270-6381B3F63A05") }},
                    {"Pipelines", new List<Guid>{ new Guid("2E08F92A-6386-42F3-A25E-F832C4F0466D"), new Guid("6E641E4F-07AA-4616-A581-45C2E79BA8F6") }},
                    {"Products", new List<Guid>{ new Guid("371BF959-5BF0-4C86-A074-83A3C12D6803") }},
                    {"Activities", new List<Guid>{ new Guid("9E8F3902-5656-442F-83C6-2376FFEF2BBD") } },
                    {"Calendar", new List<Guid>{ new Guid("b1298671-155a-4f6a-848f-88e19b7a2b62") } },
                    {"Communications", new List<Guid>{ new Guid("46F90304-80C4-41B3-9723-FE089CF6EFF6"), new Guid("16b4506a-9974-419f-95ef-715bec15bc86"), new Guid("6a52dd1e-21b9-4ff3-9364-7ffe23277dd0"), new Guid("53b75f18-b99c-4d18-a968-9840ea01beb0") }},
                    {"Automations", new List<Guid>{ new Guid("4d968d65-a63b-45a5-a8d6-c74605fe4bc2") }},
                    {"Analytics", new List<Guid>{ new Guid("B728E9C9-70F5-468D-953D-47C1D0540379"), new Guid("C728E9C9-70F5-468D-953D-47C1D0540366") } },
                    {"Configurations", new List<Guid>{ new Guid("ca914c12-eba8-44b6-8f57-9c1ccc41dca7"), new Guid("09d421ec-f0f8-44b5-b1b7-d98fc60127eb"), new Guid("6e8c8add-dfe0-4b69-b0af-73b620fd38bd"), new Guid("852ff0d9-9805-4f93-8e2a-0c63c711580b"), new Guid("46F90304-80C4-41B3-9723-16089CF6EFC9"), new Guid("45f7a7c5-4bb5-416a-9558-7192759d620e"), new Guid("7d9dd827-2c41-4287-8891-99a72707d802"), new Guid("75e6bddf-158e-4817-8c3b-9bf19af355bc"), new Guid("608f69db-1e65-4071-b232-55bc4f5c0992") }},
                    {"Client Feedback", new List<Guid>{ new Guid("ca64a50d-8aff-4860-b1f7-91390ecebe71"), new Guid("b53321be-4d6f-43ec-8baa-5189bac5e82b") } },
                    {"Settings", new List<Guid>{ new Guid("F5CDBEA8-5F4C-43DB-B26E-5DAD9A9BA622"), new Guid("56B3B47A-D846-4983-AF4C-22AAA9ABE22C"), new Guid("D2CCA3AA-5CDF-4911-8CD1-9579DC85782B"), new Guid("5E46E01E-5BDE-47A0-9690-84EB92F476B9") }},
                    {"Help Center", new List<Guid>{ new Guid("e767ba5f-654c-4852-931a-8c4b3d098b48"), new Guid("91394382-b5a6-4340-8d75-db5abc897d6a") }}
                };

                // The projection runs in memory. For each role and each category, Permissions
                // holds the role's permissions whose AppModuleId is in that category's id list,
                // and a category with no match gets an empty list rather than null.
                // VisibilityLevel is turned into its enum name string.
                var roleDTO = roles.Select(role => new  ViewRoleDTO
                {
                    RoleId = role.Id,
                    RoleName = role.Name,
                    CreatedAt = role.CreatedAt,
                    UpdatedAt = role.UpdatedAt,
                    FormattedCreatedAt = role.FormattedCreatedAt,
                    FormattedUpdatedAt = role.FormattedUpdatedAt,
                    PermissionsCategory = permissionCategories.Select(category => new ViewPermissionCategoryDTO
                    {
                        CategoryName = category.Key,
                        Permissions = role.Permissions
                            .Where(permission => category.Value.Contains(permission.AppModuleId))
                            .Select(permission => new ViewPermissionDTO
                            {
                                Id = permission.Id,
                                AppModuleId = permission.AppModuleId,
                                AppModuleName = permission.AppModule.Name,
                                IsView = permission.IsView,
                                IsCreate = permission.IsCreate,
                                IsDelete = permission.IsDelete,
                                IsUpdate = permission.IsUpdate,
                                VisibilityLevel = permission.VisibilityLevel.ToString(),
                                IsCloned = permission.IsCloned,
                            }).ToList()
                    }).ToList()
                }).ToList();
                
                // Sets to null the flags that don't apply to a module, so the client can tell "not
                // applicable" apart from false. For example, a "Dashboard" permission keeps only
                // IsView and VisibilityLevel, and "General Settings" keeps only IsView and
                // IsUpdate. Module names outside these lists keep every flag.
                foreach (var role in roleDTO)
                {
                    foreach (var permCat in role.PermissionsCategory)
                    {
                        foreach (var perm in permCat.Permissions)
                        {
                            // Matching is on the module's stored Name, exact and case-sensitive,
                            // so a module with a different name falls through every branch
                            // unchanged.
                            if (perm.AppModuleName is "Dashboard" or "User Based Analytics" or "Module Based Analytics" )
                            {
                                perm.IsCreate = null;
                                perm.IsUpdate = null;
                                perm.IsDelete = null;
                                perm.IsCloned = null;
                            } 
                            else if (perm.AppModuleName is "Emails" or "Activities" or "Invoices" or "Notes")
                            {
                                perm.IsCloned = null;
                            }
                            else if (perm.AppModuleName is "Configurations" or "Teams" or "Roles" or "Products" or "Tags"
                                     or "Activity Types" or "Activity Status" or "Custom Fields" or "Deal Reasons"
                                     or "Deal Type" or "Organizations" or "Contacts" or "Users")
                            {
                                perm.IsCloned = null;
                                perm.VisibilityLevel = null;
                            } 
                            else if (perm.AppModuleName is "Signatures")
                            {
                                perm.VisibilityLevel = null;
                            } 
                            else if (perm.AppModuleName is "General Settings")
                            {
                                perm.IsCreate = null;
                                perm.IsDelete = null;
                                perm.IsCloned = null;
                                perm.VisibilityLevel = null;
                            }
                        }
                    }
                }
                // Filtering runs after every role is loaded and shaped. The match is a lower-cased
                // substring test, so a search for "adm" keeps "Admin" and "Sub-Admin".
                if (!string.IsNullOrEmpty(Search))
                {
                    roleDTO = roleDTO.Where(r => r.RoleName.ToLower().Contains(Search.ToLower())).ToList();
                }

                // Returns 404 both when the parent has no roles and when the search matches none.
                if (!roleDTO.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Roles not found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Roles fetched successfully.";
                response.Data = roleDTO;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // Uses the inner exception's message when there is one, since that is usually
                // where the database error text sits, and otherwise the exception's own message.
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the flat permission list of one role, but only when that role belongs to the
        /// caller's parent. Each item gives the permission id, the module id and name, and
        /// isSelected, which is taken from IsView alone. An unknown id, another parent's role and a
        /// role with no permissions all give the same 404.
        /// </summary>
        public async Task<ResponseType> GetRolePermissionById(Guid id)
        {
            var response = new ResponseType();
            try
            {
                var loggedInUserId = _jwt.ExtractUserId();
                var _extractParentId = new ExtractParentId(_dbContext);
                Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);

                // Queries from Permissions rather than Roles, so each result row is one
                // permission. The role id and parent filter are applied through the Role
                // navigation.
                var roleWithPermission = await _dbContext.Permissions
                    .Include(p => p.Role)
                    .Include(p => p.AppModule)
                    .Where(p => p.Role.Id == id && p.Role.UserId == parentId)
                    .Select(p => new
                    {
                        permissionId = p.Id,
                        appModuleId = p.AppModuleId,
                        name = p.AppModule.Name,
                        isSelected = p.IsView
                    })
                    .ToListAsync();

                if (!roleWithPermission.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No permisssion found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Permissions fetched successfully.";
                response.Data = roleWithPermission;
                return response;

            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Returns the parent's Role entities themselves, newest first, without eager-loading their
        /// permissions. Returns 404 when the parent has none.
        /// </summary>
        public async Task<ResponseType> GetRoles()
        {
            var response = new ResponseType();
            try
            {
                 var loggedInUserId = _jwt.ExtractUserId();


                var _extractParentId = new ExtractParentId(_dbContext);
                Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);

                var roles = await _dbContext.Roles.Where(x=>x.UserId == parentId)
                    .OrderByDescending(x => x.CreatedAt)
                    .ToListAsync();

                if (!roles.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Roles not found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Roles fetched successfully.";
                response.Data = roles;
                return response;

            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns id and name pairs of the parent's roles for a drop-down list. No OrderBy is
        /// applied, so the order is whatever the database returns.
        /// </summary>
        public async Task<ResponseType> GetRolesDdl()
        {
            var response = new ResponseType();
            try
            {
                var loggedInUserId = _jwt.ExtractUserId();


                var _extractParentId = new ExtractParentId(_dbContext);
                Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId); 

                var roles = await _dbContext.Roles.Where(r => r.UserId == parentId)
                    .Select(role => new { Id = role.Id, Name = role.Name })
                    .ToListAsync();

                if (!roles.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No roles found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Roles fetched successfully.";
                response.Data = roles;
                return response;

            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Returns the raw Permission entities of every role owned by the parent, filtered through
        /// the Role navigation and unordered. Returns 404 when there are none.
        /// </summary>
        public async Task<ResponseType> GetRolesModuleType()
        {
            var response = new ResponseType();
            try
            {
                var loggedInUserId = _jwt.ExtractUserId();
                var _extractParentId = new ExtractParentId(_dbContext);
                Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);

                var roleModuleTypes = await _dbContext.Permissions
                    .Where(p => p.Role.UserId == parentId)
                    .ToListAsync();

                if (!roleModuleTypes.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No RoleModuleTypes found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "RoleModuleTypes fetched successfully.";
                response.Data = roleModuleTypes;
                return response;

            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Lists every app module sorted by Index, with no user or parent filter. Data wraps the
        /// list in an anonymous object, so the client reads it under a modules property rather than
        /// as a bare array.
        /// </summary>
        public async Task<ResponseType> GetAppModule()
        {
            var response = new ResponseType();
            try
            {
                var modulesQuery = _dbContext.AppModules
                    .Select(appModule => new
                    {
                        AppModuleId = appModule.Id,
                        AppModuleName = appModule.Name,
                        Index = appModule.Index
                    })
                    .OrderBy(x => x.Index);

                var modules = await modulesQuery.ToListAsync();

                if (!modules.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No Modules found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Modules list";
                response.Data = new { modules };

                return response;

            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;

                return response;
            }
        }

        /// <summary>
        /// Creates a role under the caller's parent plus one Permission per submitted module,
        /// inside one transaction. The steps are: reject an empty module list with 409; reject,
        /// with 409, a name the parent already uses, ignoring case; save the role; build the
        /// permissions; roll back with 400 if none grants view, create, delete or update; otherwise
        /// save and commit.
        /// </summary>
        public async Task<ResponseType> AddRole(RoleDto roleDto)
        {
            var response = new ResponseType();
            // The transaction spans both SaveChanges calls, so the role saved first is undone if
            // the permission step is rejected or throws.
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            {
                try
                {
                    // Validate permissions
                    if (!roleDto.Appmodulelists.Any())
                    {
                        response.StatusCode = 409;
                        response.Message =
                            "Please select at least one permission level when assigning an app module to a role.";
                        return response;
                    }

                    var userId = _jwt.ExtractUserId();

                    // parentId starts as the caller's id and is then replaced by the resolved
                    // parent, so the role is owned by the parent, not by the caller.
                    Guid parentId = userId;

                    var _extractParentId = new ExtractParentId(_dbContext);
                    parentId = await _extractParentId.GetParentIdAsync(parentId);

                    // Check for duplicate role with the same name
                    bool roleExists = await _dbContext.Roles.AnyAsync(x =>
                        x.UserId == parentId && x.Name.ToLower() == roleDto.Name.ToLower());

                    // Names are compared lower-cased within one parent, so "Admin" clashes with an
                    // existing "admin", while the same name under another parent does not.
                    if (roleExists)
                    {
                        response.StatusCode = 409;
                        response.Message = "Role with the same name already exist !";
                        return response;
                    }

                    // Create new role
                    var role = new Role
                    {
                        Name = roleDto.Name,
                        UserId = parentId,
                        CreatedAt = DateTime.UtcNow,
                        UpdatedAt = DateTime.UtcNow
                    };

                    _dbContext.Roles.Add(role);
                    // Saved before the permissions are built, so the role row exists and role.Id
                    // is set before each Permission's RoleId takes it.
                    await _dbContext.SaveChangesAsync();

                    // Each submitted module becomes one Permission, and a null VisibilityLevel
                    // falls back to All.
                    var permissions = roleDto.Appmodulelists.Select(x => new Permission
                    {
                        AppModuleId = x.AppModuleId,
                        RoleId = role.Id,
                        IsView = x.ISView,
                        IsCreate = x.ISCreate,
                        IsDelete = x.ISDelete,
                        IsUpdate = x.ISUpdate,
                        VisibilityLevel = x.VisibilityLevel ?? RoleEnums.VisibilityLevel.All,
                    }).ToList();

                    //check if permissons are empty or not then rollback
                    bool Ispermissonempty = permissions.Any(p =>
                        p.IsView || p.IsCreate || p.IsDelete || p.IsUpdate);

                    // Ispermissonempty is true when at least one permission grants view, create,
                    // delete or update. For example, two modules with only ISView set on the
                    // second pass, while two all-false modules fail. Only in the failing case does
                    // the rollback undo the role saved above.
                    if (!Ispermissonempty)
                    {
                        await transaction.RollbackAsync();
                        response.StatusCode = 400;
                        response.Message = "Select atleast one permission.";
                        return response;
                    }

                    _dbContext.Permissions.AddRange(permissions);
                    await _dbContext.SaveChangesAsync();

                    await transaction.CommitAsync();

                    response.StatusCode = 200;
                    response.Message = "Role created successfully!";
                    return response;
                }
                catch (Exception ex)
                {
                    // Undoes the role insert and any permission rows if either save, or anything
                    // else in the try, throws.
                    await transaction.RollbackAsync();
                    response.StatusCode = 500;
                    response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                    return response;
                }
            }
        }

        /// <summary>
        /// Renames a role owned by the caller's parent and overwrites the flags of its existing
        /// permissions, inside one transaction. Each request item is matched to a stored permission
        /// by AppModuleId, and items with no match are skipped, so this never adds or removes
        /// permission rows.
        /// </summary>
        public async Task<ResponseType> EditRole(EditRoleDto roleDto)
        {
            var response = new ResponseType();
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            {
                try
                {
                    var loggedInUserId = _jwt.ExtractUserId();
                    var _extractParentId = new ExtractParentId(_dbContext);
                    Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);
                    // Filtering by parent as well as id means another parent's role gives the same
                    // 404 as an unknown id.
                    var role = await _dbContext.Roles.FirstOrDefaultAsync(x => x.Id == roleDto.Id && x.UserId == parentId);

                    if (role == null)
                    {
                        response.StatusCode = 404;
                        response.Message = "No such role found with the provided role id.";
                        return response;
                    }

                    role.Name = roleDto.Name;
                    role.UpdatedAt = DateTime.UtcNow;

                    _dbContext.Roles.Update(role);
                    // The rename is saved before the permissions change. Because both sit in the
                    // same transaction, a later failure also undoes the rename.
                    await _dbContext.SaveChangesAsync();

                    // Fetch the existing permissions of the role
                    var permissions = await _dbContext.Permissions
                        .Where(p => p.RoleId == role.Id)
                        .ToListAsync();


                    // If the list names the same module twice, both items update the same tracked
                    // permission and the later item's values win.
                    foreach (var permissionDto in roleDto.Appmodulelists)
                    {
                        var permission = permissions.FirstOrDefault(p => p.AppModuleId == permissionDto.Id);

                        if (permission != null)
                        {
                            permission.IsView = permissionDto.ISView;
                            // Null create, delete, update and cloned flags become false and a null
                            // visibility becomes All, so leaving a field out clears it rather than
                            // keeping its stored value.
                            permission.IsCreate = permissionDto.ISCreate ?? false;
                            permission.IsDelete = permissionDto.ISDelete ?? false;
                            permission.IsUpdate = permissionDto.ISUpdate ?? false;
                            permission.VisibilityLevel = permissionDto.VisibilityLevel ?? RoleEnums.VisibilityLevel.All;
                            permission.IsCloned = permissionDto.IsCloned ?? false;
                            permission.UpdatedAt = DateTime.UtcNow;

                            _dbContext.Permissions.Update(permission);
                        }
                    }


                    // A single save writes every permission update made in the loop.
                    await _dbContext.SaveChangesAsync();
                    await transaction.CommitAsync();

                    response.StatusCode = 200;
                    response.Message = "Roles updated successfully!";
                    return response;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    response.StatusCode = 500;
                    response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                    return response;

                }
            }
        }

        /// <summary>
        /// Deletes a role owned by the caller's parent together with its permissions, but refuses
        /// with 409 while any user is still assigned to it.
        /// </summary>
        public async Task<ResponseType> DeleteRole(Guid id)
        {
            var response = new ResponseType();
            using var transaction = await _dbContext.Database.BeginTransactionAsync();
            {
                try
                {
                    var loggedInUserId = _jwt.ExtractUserId();
                    var _extractParentId = new ExtractParentId(_dbContext);
                    Guid parentId = await _extractParentId.GetParentIdAsync(loggedInUserId);

                    // Users are loaded so the assignment check can run in memory, and Permissions
                    // are loaded so they can be removed explicitly along with the role.
                    var role = await _dbContext.Roles
                        .Include(r => r.Permissions)
                        .Include(role => role.Users)
                        .FirstOrDefaultAsync(r => r.Id == id && r.UserId == parentId);
                    if (role is null)
                    {
                        response.StatusCode = 404;
                        response.Message = "Role not found.";
                        return response;
                    }

                    // Check if any user is linked to this role
                    if (role.Users != null && role.Users.Any())
                    {
                        // Checked before anything is removed, so a role with assigned users stays
                        // untouched, and the uncommitted transaction is discarded on dispose.
                        response.StatusCode = 409;
                        response.Message = "Cannot delete this role, because it is assigned to users.";
                        return response;
                    }

                    //  Delete associated Permissions
                    if (role.Permissions != null && role.Permissions.Any())
                    {
                        // Removed in the same SaveChanges as the role, so either both the
                        // permissions and the role are deleted or neither is.
                        _dbContext.Permissions.RemoveRange(role.Permissions);
                    }

                    //  Delete the role itself
                    _dbContext.Roles.Remove(role);
                    await _dbContext.SaveChangesAsync();

                    await transaction.CommitAsync();

                    response.StatusCode = 200;
                    response.Message = "Role deleted successfully!";
                    return response;
                }
                catch (Exception ex)
                {
                    await transaction.RollbackAsync();
                    response.StatusCode = 500;
                    response.Message = ex.InnerException is not null ? ex.InnerException.Message : ex.Message;
                    return response;
                }
            }
        }
    }
}
