/*
 * Lists the contacts that belong to the caller's root account. The user id from the JWT is
 * resolved to a parent id, and contacts whose UserId matches it are projected into flat rows. The
 * rows, or the error from any failing step, go back in a ResponseType.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using syreren.Utils;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        public async Task<ResponseType> GetContacts()
        {
            var response = new ResponseType();
            try
            {
                // step 1: read data from JWT
                var user_id = _jwt.ExtractUserId();

                // step 2: extract the organization id to get the root user id
                var organizationIdHelper = new ExtractParentId(_context);
                // Starts from the caller's own id and is replaced by whatever GetParentIdAsync
                // returns for it.
                Guid parentId = user_id;
                parentId = await organizationIdHelper.GetParentIdAsync(parentId);


                // Matches on the resolved parent id rather than the caller's id, so Name joins
                // first and last names with one space.
                var contacts = await _context.Contacts.AsNoTracking()
                .Include(c => c.Organization) // Ensure related entity is loaded properly
                .Where(c => c.UserId == parentId ) // Filter based on UserId
                .Select(c => new
                {
                    Id = c.Id,
                    Name = c.FirstName + " " + c.LastName, // Concatenate first and last names
                    Email = c.Email,
                    PhoneNo = c.Phone,
                    Organization = c.Organization.Name
                })
                .ToArrayAsync();


                response.Data = contacts;
                response.StatusCode = 200;
            }
            catch (Exception ex)
            {

                response.StatusCode = 500;
                // Prefers the inner exception's message when one exists and otherwise falls back
                // to the outer message.
                response.Message = ex.InnerException?.Message ?? ex.Message;
            }

            return response;
            }
    }
}
