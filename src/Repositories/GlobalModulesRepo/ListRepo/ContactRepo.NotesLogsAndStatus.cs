/*
 * Serves a contact's notes and activity log, creates contacts that can be linked to a deal, saves
 * display-field settings, lists contacts for a dropdown and switches a contact's active flag. The
 * read methods take the caller's timezone and date and time formats from the token through _jwt,
 * load rows without tracking, convert dates, project them into DTOs and wrap the result in a
 * ResponseType with 200, 404 or 500. Contact queries and new contacts are scoped to the id that
 * GetParentIdAsync returns for the authenticated user. AddDealContact works inside one explicit
 * transaction and calls CreatContactLog as its last write before commit, so the log row commits or
 * rolls back with the contact.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.Graph;
using syreren.Configurations;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using syreren.Utils.Helper.TimezoneHelpers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using syreren.Utils.Helper;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        public async Task<ResponseType> GetNotes(Guid contactId, PaginationFilter paginationFilter, string search, int? sortBy)
        {
            var response = new ResponseType();
            try
            {
                // Only PageNumber and PageSize are copied into a fresh filter, and the paging
                // arithmetic below reads from this copy.
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                // Fetch the user's timezone
                var userTimezone = _jwt.ExtractTimezone();
                var userDateFormat = _jwt.ExtractDateFormat();
                var userTimeFormat = _jwt.ExtractTimeFormat();
                // Loads every note of the contact into memory, sorted by note text. Search,
                // sorting and paging below all run in memory on this list.
                var notes = await _context.Notes.AsNoTracking().Include(x => x.User).Where(x => x.ContactId == contactId).OrderBy(x => x.Notes).ToListAsync();
                // Runs before the projection so that FormattedCreatedAt and FormattedUpdatedAt
                // already hold values in the caller's zone and formats. The rows were loaded with
                // AsNoTracking, so nothing changed here is written back by a later save.
                notes.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);
                var NotesDto = notes.Select(note => new ViewContactNotesDto
                {
                    Id = note.Id,
                    UserName = note.User != null ? note.User.Name : "",
                    Note = note.Notes,
                    CreatedAt = note.CreatedAt,
                    UpdatedAt = note.UpdatedAt,
                    FormattedCreatedAt = note.FormattedCreatedAt,
                    FormattedUpdatedAt = note.FormattedUpdatedAt
                }).ToList();
                // The empty check runs before the search filter. A contact with no notes gets 404,
                // but a contact whose notes simply don't match the search gets 200 with an empty
                // page.
                if (!NotesDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Notes not found.";
                    return response;
                }
                if (!string.IsNullOrEmpty(search))
                {
                    // Case-insensitive substring match. For example, a search of "call" keeps a
                    // note reading "Called back".
                    NotesDto = NotesDto.Where(a => a.Note.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                // A null sortBy keeps the query's ascending text order. 2 sorts descending by
                // text, and any other value, such as 1 or 7, sorts ascending.
                NotesDto = sortBy switch
                {
                    null => NotesDto,
                    2 => NotesDto.OrderByDescending(x => x.Note).ToList(),
                    _ => NotesDto.OrderBy(x => x.Note).ToList()
                };
                // Example: PageNumber 2, PageSize 10 and 25 matching notes gives
                // Skip(10).Take(10), which is items 11 to 20. HasNextPage is true because 20 < 25,
                // and Total_pages is Ceiling(2.5) = 3.
                var pagedData = NotesDto.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).ToList();
                // Counted after the search filter and before paging, so the totals describe the
                // filtered set, not all of the contact's notes.
                var totalRecords = NotesDto.Count;
                response.StatusCode = 200;
                response.Message = "Notes fetched successfully.";
                // The page of notes is returned under the key call_role, next to the paging
                // metadata.
                response.Data = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    Start_page = filter.PageNumber,
                    Items_per_page = filter.PageSize,
                    Total_records = totalRecords,
                    Total_pages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    call_role = pagedData,
                };
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                // EF Core wraps database failures in an outer exception, so the inner message
                // usually carries the provider's actual error text.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Adds one log row and saves it at once. Failures are rethrown unchanged so the caller
        /// decides what happens. When called from AddDealContact on the same context, the save
        /// joins that method's open transaction and is undone by its rollback.
        /// </summary>
        public async Task CreatContactLog(Guid authUserId, Guid contactId, string text)
        {
            try
            {
                var log = new ContactLog
                {
                    UserId = authUserId,
                    ContactId = contactId,
                    Text = text
                };
                _context.ContactLogs.Add(log);
                await _context.SaveChangesAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }

        public async Task<ResponseType> GetLogs(Guid contactId)
        {
            var response = new ResponseType();
            try
            {
                // Fetch the user's timezone
                var userTimezone = _jwt.ExtractTimezone();
                var userDateFormat = _jwt.ExtractDateFormat();
                var userTimeFormat = _jwt.ExtractTimeFormat();
                // Newest entries first. There is no paging or search, so every log row of the
                // contact is returned.
                var contactLogs = await _context.ContactLogs.AsNoTracking().Include(o => o.User).Where(x => x.ContactId == contactId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                contactLogs.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);
                var LogsDto = contactLogs.Select(log => new ViewContactLogs
                {
                    Id = log.Id,
                    UserName = log.User != null ? log.User.Name : "",
                    Text = log.Text,
                    CreatedAt = log.CreatedAt,
                    UpdatedAt = log.UpdatedAt,
                    FormattedCreatedAt = log.FormattedCreatedAt,
                    FormattedUpdatedAt = log.FormattedUpdatedAt
                }).ToList();
                // An empty log list is reported as 404 rather than as 200 with an empty array.
                if (!LogsDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "logs not found.";
                    return response;
                }
                response.StatusCode = 200;
                response.Message = "Logs fetched successfully.";
                response.Data = LogsDto;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        public async Task<ResponseType> AddDealContact(AddContactDto contactDto)
        {
            var response = new ResponseType();
            // The transaction begins before the try block. Every SaveChangesAsync call that
            // follows, including the one inside CreatContactLog, belongs to it, and the catch
            // block rolls all of them back together.
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var authUserId = _jwt.ExtractUserId();
                var authUser = await _context.Users.FindAsync(authUserId);
                var extractParentId = new ExtractParentId(_context);
                var parentId = await extractParentId.GetParentIdAsync(authUserId);
                bool contactExists = false;
                if (contactDto.email != null)
                {
                    contactExists = await _context.Contacts.Where(x => x.Email.ToLower() == contactDto.email.ToLower() && x.UserId == parentId).AnyAsync(); // Await here
                }
                if (contactExists)
                {
                    response.StatusCode = StatusCodes.Status409Conflict;
                    response.Message = "Contact already exist with the same email.";
                    return response;
                }
                var newContact = new Contact
                {
                    OrganizationId = contactDto.organizationId,
                    FirstName = contactDto.firstName,
                    LastName = contactDto.lastName,
                    Email = contactDto.email != null ? contactDto.email.ToLower() : null,
                    Phone = contactDto.phone,
                    Title = contactDto.title,
                    IsActive = true,
                    UserId = parentId
                };

                _context.Contacts.Add(newContact);
                if (contactDto.dealId != null)
                {
                    // Guid.Parse throws on a dealId that isn't a valid GUID. The catch block turns
                    // that into a rollback and a 500 response.
                    var dealContact = new ContactDeal
                    {
                        ContactId = newContact.Id,
                        DealId = Guid.Parse(contactDto.dealId)
                    };
                    _context.ContactDeals.Add(dealContact);
                }
                await _context.SaveChangesAsync();

                // When the creator is not the parent account and no teams were given, the creator
                // is added to userIds so a ContactUser row links them to the contact. For example,
                // a sub-user with teamIds empty and userIds null ends up with userIds =
                // [authUserId]. When any team is supplied, the creator is not added automatically.
                if (authUserId != parentId && (contactDto.teamIds == null || !contactDto.teamIds.Any()))
                {
                    contactDto.userIds ??= new List<Guid>();
                    contactDto.userIds.Add(authUserId);
                }

                // Each list of link rows is saved in one batch, after the contact row itself has
                // been saved.
                if (contactDto.teamIds != null)
                {
                    foreach (var teamId in contactDto.teamIds)
                    {
                        var contactTeam = new ContactTeam
                        {
                            ContactId = newContact.Id,
                            TeamId = teamId
                        };
                        _context.ContactTeams.Add(contactTeam);
                    }
                    await _context.SaveChangesAsync();
                }
                if (contactDto.userIds != null)
                {
                    foreach (var userId in contactDto.userIds)
                    {
                        var contactUser = new ContactUser
                        {
                            ContactId = newContact.Id,
                            UserId = userId
                        };
                        _context.ContactUsers.Add(contactUser);
                    }
                    await _context.SaveChangesAsync();
                }

                // The names are HTML-encoded because the log text is HTML markup. Without
                // encoding, a name containing "<" or "&" would change the markup shown to readers.
                await CreatContactLog(authUserId, newContact.Id, $"<div><div>Created new contact</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(newContact.FirstName)} {System.Net.WebUtility.HtmlEncode(newContact.LastName)}</div></div>");
                // The commit comes only after the log write, so the contact, its deal, team and
                // user links and the log entry become visible together.
                await transaction.CommitAsync();
                response.StatusCode = 200;
                response.Message = "Contact created successfully";

                return response;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Has no try/catch, so exceptions reach the caller instead of becoming a 500 response.
        /// ToDictionary throws if two entries share a FieldId. Ids with no stored field are
        /// ignored, and the method returns 200 even when nothing matched.
        /// </summary>
        public async Task<ResponseType> UpdateContactDisplayFields(List<UpdateDisplayFields> dto)
        {
            var ids = dto.Select(x => x.FieldId).ToList();
            var fields = await _context.ContactDisplayFields.Where(x => ids.Contains(x.Id)).ToListAsync();
            if (fields.Any())
            {
                var incomingDict = dto.ToDictionary(x => x.FieldId);
                foreach (var i in fields)
                {
                    if (incomingDict.TryGetValue(i.Id, out var updateField))
                    {
                        i.IsDisplayed = updateField.IsDisplayed;
                        i.Index = updateField.Index;
                        // The entity is already tracked from the query above, and Update marks all
                        // of its properties as modified for the single save that follows.
                        _context.ContactDisplayFields.Update(i);
                    }
                }
                await _context.SaveChangesAsync();
            }
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Fields updated successfully."
            };
        }

        public async Task<ResponseType> GetContactsDropDownlist()
        {
            var response = new ResponseType();
            try
            {
                var authUserId = _jwt.ExtractUserId();
                var authUser = await _context.Users.FindAsync(authUserId);

                // Extract Parent ID
                var extractParentId = new ExtractParentId(_context);
                var parentId = await extractParentId.GetParentIdAsync(authUserId);

                List<ViewContactDropdownDto> contacts;

                // Returns every contact under the parent id, active or not, with no paging. Only
                // the five projected columns reach the DTO.
                var contactQuery = _context.Contacts.AsNoTracking().Include(x => x.Organization)
                .ThenInclude(o => o.OrganizationLogs).Include(x => x.Organization).ThenInclude(o => o.Notes).Where(x => x.UserId == parentId);

                contacts = await contactQuery
                    .Select(c => new ViewContactDropdownDto
                    {
                        id = c.Id,
                        firstName = c.FirstName,
                        lastName = c.LastName,
                        email = c.Email,
                        phone = c.Phone
                    })
                    .ToListAsync();

                // An empty result is reported as 404, in the same way as notes and logs.
                if (!contacts.Any())
                {
                    response.Message = "No contacts Found";
                    response.StatusCode = 404;
                    return response;
                }
                response.StatusCode = 200;
                response.Message = "Contact list fetched successfully";
                response.Data = contacts;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// The contact must belong to the caller's parent id. A contact owned by someone else gets
        /// the same 404 as one that doesn't exist. An Id that isn't a GUID makes Guid.Parse throw,
        /// which ends in the 500 branch.
        /// </summary>
        public async Task<ResponseType> UpdateStatus(string Id, bool status)
        {
            try
            {
                var authUserId = _jwt.ExtractUserId();
                var authUser = await _context.Users.FindAsync(authUserId);

                // Extract Parent ID
                var extractParentId = new ExtractParentId(_context);
                var parentId = await extractParentId.GetParentIdAsync(authUserId);

                var contactId = Guid.Parse(Id);
                var contact = await _context.Contacts.Include(c => c.ContactTeams).Include(c => c.ContactUsers).FirstOrDefaultAsync(c => c.Id == contactId && c.UserId == parentId);
                if (contact == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Contact not found."
                    };
                }

                contact.IsActive = status;
                // UpdatedAt is stamped in UTC here. The read methods convert dates to the caller's
                // zone only when displaying them.
                contact.UpdatedAt = DateTime.UtcNow;

                _context.Contacts.Update(contact);
                await _context.SaveChangesAsync();
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Status updated successfully!"
                };
            }
            catch (Exception ex)
            {
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }

        /// <summary>
        /// Keeps only the characters that char.IsDigit accepts, which includes Unicode decimal
        /// digits as well as ASCII. For example, "+1 (555) 010-2000" becomes "15550102000". A null
        /// phone throws.
        /// </summary>
        internal static string GetDigitsOnly(string phone)
        {
            return new string(phone.Where(char.IsDigit).ToArray());
        }
    }
}
