/*
 * Builds one page of the organization list for the user named in the JWT. GetAllOrganizationsAsync
 * picks the source set by account ownership and visibility level, using GetAllOrganizations or
 * GetAllOrganizationsForTeamsorSelf. Both of those go through MapOrganizations, which loads the
 * rows, converts their dates to the user's timezone and maps them to list DTOs. The whole set is
 * then searched, sorted, filtered by ApplyFiltersOnOrganizations and paged in memory, so each call
 * loads every visible organization. The page is returned in a ResponseType with paging metadata
 * and the account's display fields, and the same type carries the 404 and 500 outcomes.
 */
using syreren.DTO.Global;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using System.Linq.Expressions;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Helper.TimezoneHelpers;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class OrganizationRepo: IOrganizationRepo
    {
        /// <summary>
        /// Returns 200 with a page of organizations, 404 when nothing is left after search and
        /// filter, or 500 with the exception text. Search, sort and filter run in that order, and a
        /// Where keeps the order set by the sort.
        /// </summary>
        public async Task<ResponseType> GetAllOrganizationsAsync(PaginationFilter paginationFilter
            ,string? name,string? order,
    string? sortBy, OrganizationFilterBy? filterBy)
        {
            ResponseType response = new ResponseType();
            try
            {
                // The page number and size are copied into a fresh PaginationFilter, and only that
                // copy is used for Skip, Take and the metadata.
                var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);

                var userGuidId = _jwt.ExtractUserId();
                var UserId = userGuidId;

                var extractParentId = new ExtractParentId(_context);
                // parentId is the account the user belongs to, and it scopes both the owned
                // organizations and the display fields.
                var parentId = await extractParentId.GetParentIdAsync(UserId);

                var getVisibilityLevel = new GetVisibilityLevel(_context);
                var visibility = await getVisibilityLevel.GetVisibilityAsync(UserId, "Organizations");

                var accessUserIds = new List<ViewOrganizationListDto>();

                // The account owner, whose id equals parentId, sees every owned organization
                // whatever the visibility. Other users with All visibility see the same set, and
                // the rest are limited to team or personal links.
                if (parentId == UserId || visibility == VisibilityLevel.All)
                    accessUserIds = await GetAllOrganizations(parentId);
                else
                    accessUserIds = await GetAllOrganizationsForTeamsorSelf(UserId, visibility);

                if (!string.IsNullOrEmpty(name))
                {
                    // The search is a case-insensitive substring match. The phone number is
                    // checked both as stored and after ContactRepo.GetDigitsOnly, so a search in either
                    // form can match.
                    var searchLower = name.Trim().ToLower();
                    accessUserIds = accessUserIds
                        .Where(o =>
                            (!string.IsNullOrEmpty(o.OrganizationName) && o.OrganizationName.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.Email) && o.Email.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.Website) && o.Website.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.PhoneNumber) && o.PhoneNumber.ToLower().Contains(searchLower)) ||
                            (!string.IsNullOrEmpty(o.PhoneNumber) && ContactRepo.GetDigitsOnly(o.PhoneNumber!).Contains(searchLower))
                        ).ToList();
                }
                // An empty order or "none" skips sorting, and the list stays in the name order set
                // by MapOrganizations. Any other order value that is not "asc" sorts descending.
                if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
                {
                    // A null or unknown sortBy matches no case, so the list is left unsorted here.
                    switch (sortBy?.ToLower())
                    {
                        case "organizationname":
                            // String keys use the default comparer, so in ascending order null
                            // values come first.
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.OrganizationName).ToList()
                                : accessUserIds.OrderByDescending(o => o.OrganizationName).ToList();
                            break;
                        case "email":
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.Email).ToList()
                                : accessUserIds.OrderByDescending(o => o.Email).ToList();
                            break;
                        case "phonenumber":
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.PhoneNumber).ToList()
                                : accessUserIds.OrderByDescending(o => o.PhoneNumber).ToList();
                            break;
                        case "website":
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.Website).ToList()
                                : accessUserIds.OrderByDescending(o => o.Website).ToList();
                            break;
                        case "createdat":
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.CreatedAt).ToList()
                                : accessUserIds.OrderByDescending(o => o.CreatedAt).ToList();
                            break;
                        case "createdbyname":
                            accessUserIds = order.ToLower() == "asc"
                                ? accessUserIds.OrderBy(o => o.CreatedByName).ToList()
                                : accessUserIds.OrderByDescending(o => o.CreatedByName).ToList();
                            break;
                    }
                }


                // A null filterBy skips filtering, and ApplyFiltersOnOrganizations returns the
                // list unchanged for values it does not handle.
                if (filterBy.HasValue)
                {
                    accessUserIds = await ApplyFiltersOnOrganizations(filterBy, accessUserIds);
                }
                // The count is taken after search and filter, so totalCount and the paging flags
                // describe the filtered set and not all accessible organizations.
                var userCount = accessUserIds.Count();
                // Pages are 1-based. With page 2, size 10 and 25 matches, this skips 10 and takes
                // items 11 to 20.
                var accessUser = accessUserIds.Skip((validFilter.PageNumber - 1) * validFilter.PageSize).Take(validFilter.PageSize);

                // Display fields are read for parentId, so every user in the account shares one
                // column layout. They are sent sorted by Index.
                var fields = await _context.OrganizationDisplayFields
                 .Where(x => x.UserId == parentId)
                 .Select(x => new
                 {
                     x.IsCustomField,
                     x.Id,
                     x.Name,
                     x.IsDisplayed,
                     x.Index
                 })
                 .ToListAsync();

                // This check runs after the fields query, so that query is made even when the
                // result is 404.
                if (userCount == 0)
                {
                    response.StatusCode = 404;
                    response.Message = "No organizations found!";
                    return response;
                }
                // In the example of 25 matches at page 2 and size 10, nextPage is true because 20
                // < 25, previousPage is true, and totalPages is Ceiling(2.5) = 3.
                response = new ResponseType
                {
                    StatusCode = 200,
                    Message = "Data found.",
                    Data = new
                    {
                        nextPage = validFilter.PageNumber * validFilter.PageSize < userCount ? true : false,
                        previousPage = validFilter.PageNumber > 1 ? true : false,
                        currentPage = validFilter.PageNumber,
                        pageSize = validFilter.PageSize,
                        totalCount = userCount,
                        totalPages = (int)Math.Ceiling((double)userCount / validFilter.PageSize),
                        fields = fields.OrderBy(x => x.Index),
                        list = accessUser
                    }
                };
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // The inner exception's message is preferred because it usually holds the database
                // error behind a wrapped exception.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Organizations owned by the account (UserId equals parentId), ordered by name.
        /// </summary>
        private async Task<List<ViewOrganizationListDto>> GetAllOrganizations(Guid parentId)
        {
            return await MapOrganizations(_context.Organizations.Where(o => o.UserId == parentId && !o.IsDeleted));
        }

        /// <summary>
        /// With Team visibility: organizations linked to one of the user's teams or to the user;
        /// any other level: only those linked to the user.
        /// </summary>
        private async Task<List<ViewOrganizationListDto>> GetAllOrganizationsForTeamsorSelf(Guid authUserId, VisibilityLevel visibility)
        {
            var teamIds = visibility == VisibilityLevel.Team
                ? await _context.UserTeams.Where(x => x.UserId == authUserId).Select(x => x.TeamId).ToListAsync()
                : new List<Guid>();
            // For levels other than Team, teamIds is empty, so the team test never matches and
            // only direct user links count.
            return await MapOrganizations(_context.Organizations.Where(o => !o.IsDeleted &&
                (o.OrganizationTeams.Any(ot => teamIds.Contains(ot.TeamId)) || o.OrganizationUsers.Any(ou => ou.UserId == authUserId))));
        }

        private async Task<List<ViewOrganizationListDto>> MapOrganizations(IQueryable<Organization> query)
        {
            // The organizations are read without tracking, and creator, team links and user links
            // are loaded so the mapping below needs no further queries. Rows are ordered by Name,
            // which is the default list order.
            var organizations = await query.AsNoTracking().Include(o => o.CreatedBy).Include(o => o.OrganizationTeams)
                .Include(o => o.OrganizationUsers).OrderBy(o => o.Name).ToListAsync();
            // Dates are converted in place using the timezone, date format and time format from
            // the JWT, before the Formatted fields are copied into the DTOs.
            organizations.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());
            return organizations.Select(o => new ViewOrganizationListDto
            {
                Id = o.Id,
                OrganizationName = o.Name,
                Email = o.Email,
                Website = o.Website,
                PhoneNumber = o.PhoneNumber,
                CountryCode = o.CountryCode,
                Address = o.Address,
                CreatedByName = o.CreatedBy?.Name,
                CreatedAt = o.CreatedAt,
                UpdatedAt = o.UpdatedAt,
                FormattedCreatedAt = o.FormattedCreatedAt,
                FormattedUpdatedAt = o.FormattedUpdatedAt,
                teamIds = o.OrganizationTeams?.Select(x => x.TeamId).ToList(),
                userIds = o.OrganizationUsers?.Select(x => x.UserId).ToList()
            }).ToList();
        }

        /// <summary>
        /// Filters the mapped list in memory; weeks start on Monday (server date), as for contacts.
        /// </summary>
        private Task<List<ViewOrganizationListDto>> ApplyFiltersOnOrganizations(OrganizationFilterBy? filter, List<ViewOrganizationListDto> organizations)
        {
            var now = DateTime.Today;
            // This finds Monday of the current week. On Wednesday the offset is -3 + 1 = -2 days,
            // and on Sunday it is -0 - 6 = -6 days, so Sunday counts as the end of the week.
            var startOfThisWeek = now.AddDays(-(int)now.DayOfWeek + (now.DayOfWeek == DayOfWeek.Sunday ? -6 : 1));
            var result = filter switch
            {
                OrganizationFilterBy.NewThisWeek => organizations.Where(x => x.CreatedAt.Date >= startOfThisWeek).ToList(),
                OrganizationFilterBy.NewLastWeek => organizations.Where(x => x.CreatedAt.Date >= startOfThisWeek.AddDays(-7) && x.CreatedAt.Date < startOfThisWeek).ToList(),
                OrganizationFilterBy.RecentlyCreatedOrganizations => organizations.Where(x => x.CreatedAt.Date >= now).ToList(),
                OrganizationFilterBy.RecentlyModifiedOrganizations => organizations.Where(x => x.UpdatedAt.Date >= now).ToList(),
                _ => organizations
            };
            // The filtering is synchronous, so the result is wrapped in a completed task to match
            // the awaited call site.
            return Task.FromResult(result);
        }
    }
}
