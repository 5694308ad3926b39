using syreren.Configurations;
using syreren.Utils.Enums.RoleEnums;
using Microsoft.EntityFrameworkCore;

namespace syreren.Utils.Helper
{
    /// <summary>
    /// What records of a module a user sees: the owner of an account (no role) sees all, a user
    /// with a role sees what the role's permission for that module allows.
    /// </summary>
    public class GetVisibilityLevel
    {
        private readonly DatabaseContext _context;

        public GetVisibilityLevel(DatabaseContext context)
        {
            _context = context;
        }

        public async Task<VisibilityLevel> GetVisibilityAsync(Guid userId, string moduleName)
        {
            var roleId = await _context.Users.Where(u => u.Id == userId).Select(u => u.RoleId).FirstOrDefaultAsync();
            if (roleId == null)
            {
                return VisibilityLevel.All;
            }
            var level = await _context.Permissions
                .Where(p => p.RoleId == roleId && p.AppModule.Name == moduleName)
                .Select(p => p.VisibilityLevel)
                .FirstOrDefaultAsync();
            return level ?? VisibilityLevel.Private;
        }
    }
}
