/*
 * Returns one page of contacts visible to the calling user, inside a ResponseType that carries a
 * status code, a message and data. The caller's id comes from the JWT. Its parent id and its
 * visibility level for "Contacts" decide which contacts are loaded. The loaded list is searched,
 * sorted and filtered in memory, then sliced into a page. That page is returned with paging
 * metadata and the display-field settings stored under the parent id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.Utils.Enums.ContactEnums;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        public async Task<ResponseType> GetAllContactsList(PaginationFilter paginationFilter, string? Name, string? order, string? sortBy, ContactsFilterBy? filterBy) 
        {
            ResponseType response = new ResponseType();
            // Copies only the page number and page size out of the incoming filter; everything
            // after this line uses this copy.
            var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            try
            {
                Guid userId = _jwt.ExtractUserId();
                var user = await _context.Users.FindAsync(userId);
                var ExtractParentId = new ExtractParentId(_context);
                var parentId = await ExtractParentId.GetParentIdAsync(userId);
                var getVisibilityLevel = new GetVisibilityLevel(_context);
                var VisibilityLevel = await getVisibilityLevel.GetVisibilityAsync(userId, "Contacts");
                List<ViewContactListDto> data = new List<ViewContactListDto>();
                // The full contact set under the parent is loaded when the parent id equals the
                // caller's own id or the visibility level is All. Otherwise the team/self loader
                // receives the level.
                if(parentId == userId || VisibilityLevel == VisibilityLevel.All)
                {
                    data = await GetAllContacts(parentId);
                }
                else
                {
                    data = await GetAllContactsForTeamsorSelf(userId, VisibilityLevel);
                }

                if (!string.IsNullOrEmpty(Name))
                {
                    // The search term is trimmed and lowercased once. Each field below is
                    // lowercased before the Contains check, so matching ignores case.
                    var searchLower = Name.Trim().ToLower();

                    data = data
                        .Where(o =>
                            (!string.IsNullOrEmpty(o.firstName) && o.firstName.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.lastName) && o.lastName.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.email) && o.email.ToLower().Contains(searchLower)) ||
                            (o.Organization != null && o.Organization.Name.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.phone) && o.phone.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.phone) && GetDigitsOnly(o.phone).Contains(searchLower))
                        )
                        .ToList();
                }

                // Sorting is skipped when order is null, empty or "none" in any case. Any other
                // order value except "asc" sorts descending. An unknown or null sortBy leaves the
                // list in its loaded order.
                if (!string.IsNullOrEmpty(order) && !(string.Equals(order, "none", StringComparison.OrdinalIgnoreCase)))
                {
                    switch (sortBy?.ToLower())
                    {
                        case "firstname":
                            data = order.ToLower() == "asc"
                                ? data.OrderBy(c => c.firstName).ToList()
                                : data.OrderByDescending(c => c.firstName).ToList();
                            break;

                        case "email":
                            data = order.ToLower() == "asc"
                                ? data.OrderBy(c => c.email).ToList()
                                : data.OrderByDescending(c => c.email).ToList();
                            break;

                        case "phone":
                            data = order.ToLower() == "asc"
                                ? data.OrderBy(c => c.phone).ToList()
                                : data.OrderByDescending(c => c.phone).ToList();
                            break;

                        // Contacts with no Organization give a null key, and LINQ to Objects
                        // orders null first when ascending.
                        case "organizationname":
                            data = order.ToLower() == "asc"
                                ? data.OrderBy(c => c.Organization?.Name).ToList()
                                : data.OrderByDescending(c => c.Organization?.Name).ToList();
                            break;

                        case "isactive":
                            data = order.ToLower() == "asc"
                                ? data.OrderBy(c => c.isActive).ToList()
                                : data.OrderByDescending(c => c.isActive).ToList();
                            break;
                    }
                }

                // The filter runs after searching and sorting, so the filter method receives a
                // list that is already narrowed and ordered.
                if (filterBy != null)
                    data = await ApplyFilterOnContacts((ContactsFilterBy)filterBy , data);

                // The total is counted after search and filter but before paging, so it drives the
                // page metadata below.
                int totalCount = data.Count;
                // For example, page 3 with size 10 skips 20 items and takes 10. The Skip/Take
                // result is a lazy sequence over the list, not a new list.
                var pagedData = data
                    .Skip((filter.PageNumber - 1) * filter.PageSize)
                    .Take(filter.PageSize);
                // Display-field settings are read by parentId, not by the caller's id, so every
                // user under one parent gets the same settings.
                var displayData = await _context.ContactDisplayFields
                                .Where(x => x.UserId == parentId)
                                .Select(x => new { x.IsCustomField, x.Id, x.Name, x.IsDisplayed, x.Index })
                                .ToListAsync();
                // An empty result after filtering returns 404 with no Data, so callers do not
                // receive paging metadata in that case.
                if (totalCount == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "No contacts found!";
                }
                else
                {
                    // For example, page 2, size 10 and 25 items give HasNextPage true (20 < 25),
                    // HasPreviousPage true and TotalPages = ceil(2.5) = 3.
                    response = new ResponseType
                    {
                        StatusCode = 200,
                        Message = "Data found.",
                        Data = new
                        {
                            HasNextPage = (filter.PageNumber * filter.PageSize < totalCount),
                            HasPreviousPage = (filter.PageNumber > 1),
                            filter.PageNumber,
                            filter.PageSize,
                            TotalCount = totalCount,
                            TotalPages = (int)Math.Ceiling(totalCount / (double)filter.PageSize),
                            DisplayFields = displayData,
                            Data = pagedData
                        }
                    };
                }
            }
            catch (Exception ex)
            {

                // Any exception becomes a 500. The message comes from the inner exception when
                // there is one, otherwise from the exception itself.
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
            }
            return response;
        }
    }
}
