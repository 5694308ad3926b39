using syreren.Configurations;
using Microsoft.EntityFrameworkCore;

namespace syreren.Utils.Helper
{
    /// <summary>
    /// The account owner's id: a user added by another user belongs to that user's account.
    /// </summary>
    public class ExtractParentId
    {
        private readonly DatabaseContext _context;

        public ExtractParentId(DatabaseContext context)
        {
            _context = context;
        }

        public async Task<Guid> GetParentIdAsync(Guid userId)
        {
            var parentId = await _context.Users.Where(u => u.Id == userId).Select(u => u.ParentId).FirstOrDefaultAsync();
            return parentId ?? userId;
        }
    }
}
