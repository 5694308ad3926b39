/*
 * Reads a contact and its deals for the caller, scoping every query to the id that
 * GetParentIdAsync returns for the user in the JWT. GetContactById projects one contact with its
 * organization, team and user ids and custom fields into a DTO. It formats the timestamps with the
 * caller's JWT date and time formats, then attaches a deal count per pipeline. GetDealById loads
 * every deal linked to the contact, adjusts dates to the caller's timezone and builds display
 * rows. It then searches, sorts and pages those rows in memory. Both methods report through a
 * ResponseType and turn any exception into a 500 carrying the message.
 */
using System.Net;
using syreren.DTO;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo;

public partial class ContactRepo : IContactRepo
{
    public async Task<ResponseType> GetContactById(Guid contactId)
    {
        var response = new ResponseType();
        try
        {
            // Queries filter on the id from GetParentIdAsync, not on the caller's own id, so the
            // contact must belong to that parent account.
            var userId = _jwt.ExtractUserId();
            var extractParentId = new ExtractParentId(_context);
            var parentId = await extractParentId.GetParentIdAsync(userId);

            var userTimezone = _jwt.ExtractTimezone();
            var userDateFormat = _jwt.ExtractDateFormat();
            var userTimeFormat = _jwt.ExtractTimeFormat();
            // Filtering on both owner and contact id means a contact from another account yields
            // null here, just like a missing one.
            var contact = _context.Contacts.AsNoTracking().Include(c => c.Organization)
                .Include(c => c.ContactCustomFields)
                .ThenInclude(c => c.CustomFieldContact)
                .AsNoTracking().Where(c => c.UserId == parentId && c.Id == contactId)
                .Select(c => new GetContactDto
                {
                    Id = c.Id,
                    firstName = c.FirstName,
                    lastName = c.LastName,
                    contactName = c.FirstName + " " + c.LastName,
                    email = c.Email,
                    phoneNo = c.Phone,
                    countryCode = c.CountryCode,
                    orgName = c.Organization.Name,
                    Title = c.Title,
                    orgPhoneNumber = c.Organization.PhoneNumber,
                    orgCountryCode = c.Organization ==null? null : c.Organization.CountryCode,
                    orgWebsite = c.Organization.Website,
                    orgDescription = c.Organization.Description,
                    CreatedAt = _timezoneHelper.ConvertToLocalTime(c.CreatedAt, userTimezone),
                    UpdatedAt = _timezoneHelper.ConvertToLocalTime(c.UpdatedAt, userTimezone),
                    Organization = c.Organization != null ? new OrganizationMiniDto
                    {
                        Id = c.Organization.Id,
                        Name = c.Organization.Name
                    } : null,
                    teamIds = c.ContactTeams != null ? c.ContactTeams.Select(x => x.TeamId).ToList() : null,
                    userIds = c.ContactUsers != null ? c.ContactUsers.Select(x => x.UserId).ToList() : null,
                    CustomFields = c.ContactCustomFields.Select(ccf => new CustomFieldOrganizationDto
                    {
                        fieldId = ccf.CustomFieldContact.Id,
                        id = ccf.Id,
                        FieldName = ccf.CustomFieldContact.FieldName,
                        FieldValue = ccf.FieldValue,
                        CustomFieldType = ccf.CustomFieldContact.CustomFieldType != null ? ccf.CustomFieldContact.CustomFieldType.ToString() : "",
                        SubType = ccf.CustomFieldContact.SubType != null ? ccf.CustomFieldContact.SubType.ToString() : "",
                        IsEncrypted = ccf.CustomFieldContact.IsEncrypted,
                        PhoneCharacterLength = ccf.CustomFieldContact.PhoneCharacterLength,
                        FieldMultiValue = ccf.CustomFieldContact.FieldMultiValue,
                        DefaultValue = ccf.CustomFieldContact.DefaultValue,
                        IsRequired = ccf.CustomFieldContact.IsRequired
                    }).ToList()
                })
                .FirstOrDefault();
            // FirstOrDefault gives null when nothing matched, so formatting is skipped; the
            // pattern is date format, a space, then time format, e.g. "dd/MM/yyyy" and "HH:mm"
            // give "dd/MM/yyyy HH:mm".
            if (contact != null)
            {
                contact.FormattedCreatedAt = contact.CreatedAt.ToString(userDateFormat + " " + userTimeFormat);
                contact.FormattedUpdatedAt = contact.UpdatedAt.ToString(userDateFormat + " " + userTimeFormat);
            }
            // Groups the contact's deal links by the pipeline of each deal's board; e.g. three
            // deals in one pipeline and one in another give two rows with counts 3 and 1.
            var pipeline = await _context.ContactDeals.Include(cd => cd.Deal)
                .ThenInclude(d => d.Board)
                .ThenInclude(b => b.Pipeline)
                .Include(cd => cd.Contact)
                .ThenInclude(c => c.Organization)
                .Where(cd => cd.ContactId == contactId && cd.Contact.UserId == parentId)
                .GroupBy(cd => cd.Deal.Board.Pipeline)
                .Select(g => new PipeLineDto
                {
                    pipeLineName = g.Key.Name,
                    dealsCount = g.Count()
                })
                .ToListAsync();
            var contactPipeline = pipeline;
            if (contact != null)
                contact.pipelines = contactPipeline;
            // The status is 200 whether or not a contact was found, so a missing or foreign
            // contact shows up only as null Data.
            response.Data = contact;
            response.StatusCode = (int)HttpStatusCode.OK;
            response.Message = "Contact details retrieved successfully!";
            return response;
        }
        catch (Exception e)
        {
            response.StatusCode = (int)HttpStatusCode.InternalServerError;
            // Prefers the inner exception's message, which for database errors usually holds the
            // underlying cause, and falls back to the outer message.
            response.Message = e.InnerException?.Message ?? e.Message;
            return response;
        }
    }


    /// <summary>
    /// Despite the name, contactId selects a contact, and the result is a page of that contact's
    /// deals.
    /// </summary>
    public async Task<ResponseType> GetDealById(Guid contactId, PaginationFilter paginationFilter,
        string search, int? sortBy)
    {
        var response = new ResponseType();
        try
        {
            var userTimezone = _jwt.ExtractTimezone();
            var userDateFormat = _jwt.ExtractDateFormat();
            var userTimeFormat = _jwt.ExtractTimeFormat();
            var userCurrency = _jwt.ExtractCurrency();
            var userId = _jwt.ExtractUserId();
            var extractParentId = new ExtractParentId(_context);
            var parentId = await extractParentId.GetParentIdAsync(userId);
            var validFilter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            // Loads every matching deal ordered by name; search, sorting and paging all happen
            // afterwards on the in-memory list.
            var deals = await _context.Deals.AsNoTracking().Include(x => x.Board)
                .ThenInclude(x => x.Pipeline)
                .Include(x => x.ContactDeals)
                .ThenInclude(x => x.Contact)
                .ThenInclude(x => x.Organization)
                .AsNoTracking().Where(x => x.ContactDeals.Any(cd => cd.ContactId == contactId && cd.Contact.UserId == parentId))
                .OrderBy(x => x.Name)
                .ToListAsync();
            // Called on the loaded list before projection, so any changes it makes to the deals
            // carry into the rows built below.
            deals.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);
            // ClosingDate is converted first and then cut to midnight, and only its date part is
            // formatted below.
            deals.ForEach(x => x.ClosingDate = _timezoneHelper.ConvertToLocalTime(x.ClosingDate, userTimezone).Date);
            var result = deals.Select(x => new ViewDealsInContactDto
            {
                Id = x.Id,
                PipelineId = x.Board.PipelineId,
                PipelineName = x.Board.Pipeline.Name,
                Name = x.Name,
                ClosingDate = x.ClosingDate.ToString(userDateFormat),
                Amount = x.Amount != null ? $"{userCurrency[0]} {x.Amount}" : "",
                CreatedAt = x.CreatedAt,
                UpdatedAt = x.UpdatedAt,
                FormattedCreatedAt = x.FormattedCreatedAt,
                FormattedUpdatedAt = x.FormattedUpdatedAt
            }).ToList();
            // This NotFound means the contact has no deals at all for this account, before any
            // search is applied.
            if (!result.Any())
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                response.Message = "Deals not found.";
                return response;
            }
            
            if (!string.IsNullOrEmpty(search))
            {
                // Matching is a case-insensitive substring test done by lowercasing both sides.
                result = result.Where(t => t.Name.ToLower().Contains(search.ToLower())).ToList();
            }
            
            // sortBy 2 sorts by name descending and any other non-null value by name ascending;
            // null keeps the name order from the query.
            if (sortBy != null)
            {
                switch (sortBy)
                {
                    case 2:
                        result = result.OrderByDescending(t => t.Name).ToList();
                        break;
                    default:
                        result = result.OrderBy(t => t.Name).ToList();
                        break;
                }
            }
            
            // This second check catches a search that filtered out every deal, so an empty page is
            // reported as NotFound rather than OK.
            if (!result.Any())
            {
                response.StatusCode = (int)HttpStatusCode.NotFound;
                response.Message = "Deals not found.";
                return response;
            }
            
            // Page 2 of size 10 skips 10 rows and takes the next 10; the sequence is not
            // materialized here, so it is enumerated when the response data is read.
            var data = result.Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
                .Take(validFilter.PageSize);
            // Counts the filtered rows, not the page, so the totals describe all matches.
            var totalItems = result.Count();
            return new ResponseType
            {
                StatusCode = (int)HttpStatusCode.OK,
                Message = "Deal details retrieved successfully!",
                Data = new
                {
                    nextPage = validFilter.PageNumber * validFilter.PageSize < totalItems,
                    previousPage = validFilter.PageNumber > 1,
                    pageNumber = validFilter.PageNumber,
                    pageSize = validFilter.PageSize,
                    totalItems = totalItems,
                    totalPages = (int)Math.Ceiling(totalItems / (double)validFilter.PageSize),
                    data = data
                }
            };
        }
        catch (Exception e)
        {
            // Same reporting as in GetContactById, so callers get the innermost available message
            // with a 500.
            response.StatusCode = (int)HttpStatusCode.InternalServerError;
            response.Message = e.InnerException?.Message ?? e.Message;
            return response;
        }
    }
}
