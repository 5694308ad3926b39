/*
 * These ContactRepo members edit and soft-delete contacts and manage a contact's attachments and
 * notes. Every method reports its outcome as a ResponseType carrying an HTTP-style status code
 * instead of throwing. The four writing methods open a transaction on _context, and their catch
 * blocks roll it back and return 500 with the inner exception message when there is one. Changes
 * are recorded through CreatContactLog using the acting user id taken from the JWT. Attachment
 * files live in _storageService under a configured folder, and reads hand back the result of
 * GetAsync(path, 30) in place of the stored path.
 */
using System.Dynamic;
using syreren.Configurations;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo;

public partial class ContactRepo : IContactRepo
{
    /// <summary>
    /// Overwrites the contact's fields and replaces its whole set of user or team links with those
    /// in contactDto. It rejects bad input, loads the contact, checks for duplicates, saves the
    /// fields, clears the old links, adds the new ones, commits and only then logs.
    /// </summary>
    public async Task<object> UpdateContact(UpdateContactDto contactDto, Guid Id)
    {
        var response = new ResponseType();

        // A contact is linked to users or to teams, never both; teamIds [a] with userIds [b] gives
        // 409. An empty list counts as absent, and this check runs before any transaction is
        // opened.
        if (contactDto.teamIds != null && contactDto.teamIds.Any() && contactDto.userIds != null && contactDto.userIds.Any())
        {
            response.StatusCode = 409;
            response.Message = "You cannot specify both users and teams at the same time. Please select either users or teams, but not both.";
            return response;
        }

        var validation = new ValidationErrorResponse();
        var errors = new Dictionary<string, List<string>>();
        var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            Guid authUserId = _jwt.ExtractUserId();
            var authUser = await _context.Users.FindAsync(authUserId);
            var extractParentId = new ExtractParentId(_context);
            // Duplicate checks below only compare against contacts whose UserId equals this parent
            // id, so the same email can exist under another account.
            var parentId = await extractParentId.GetParentIdAsync(authUserId);

            // The link collections are loaded so the existing links can be removed from the
            // tracked contact further down.
            var contact = await _context.Contacts
                .Include(c => c.ContactTeams)
                .Include(c => c.ContactUsers)
                .FirstOrDefaultAsync(c => c.Id == Id);

            if (contact == null)
            {
                response.StatusCode = 404;
                response.Message = "Contact not found.";
                return response;
            }

            // email already exist
            if (!string.IsNullOrEmpty(contactDto.email))
            {
                var emailExists = _context.Contacts.Where(x => x.Email.ToLower() == contactDto.email.ToLower() && x.UserId == parentId && x.Id != Id).Any();
                if (emailExists)
                {
                    response.StatusCode = 409;
                    response.Message = "Contact already exist with the same email.";
                    return response;
                }
            }

            //  phone already exist
            if (!string.IsNullOrEmpty(contactDto.phone))
            {
                // Phone is compared exactly as sent, with no normalisation, and the country code
                // plays no part in the match.
                var phoneExists = _context.Contacts.Where(x => x.Phone == contactDto.phone && x.UserId == parentId && x.Id != Id).Any();
                if (phoneExists)
                {
                    response.StatusCode = 409;
                    response.Message = "Contact already exist with the same phone number.";
                    return response;
                }
            }

            // Every field is assigned unconditionally, so a null in the DTO clears the stored
            // value rather than keeping it.
            contact.OrganizationId = contactDto.organizationId;
            contact.FirstName = contactDto.firstName;
            contact.LastName = contactDto.lastName;
            // Email is stored lower-cased to match the case-insensitive duplicate check; a null
            // email stays null.
            contact.Email = contactDto.email?.ToLower();
            contact.Phone = contactDto.phone;
            contact.CountryCode = contactDto.countryCode;
            contact.Title = contactDto.title;
            contact.UpdatedAt = DateTime.UtcNow;

            _context.Contacts.Update(contact);
            await _context.SaveChangesAsync();

            //  delete existing users and teams first
            if (contact.ContactTeams != null)
            {
                // ToList takes a copy because removing items from a collection while iterating it
                // directly would throw.
                foreach (var contactTeam in contact.ContactTeams.ToList())
                    contact.ContactTeams.Remove(contactTeam);
            }

            foreach (var contactUser in contact.ContactUsers.ToList())
                contact.ContactUsers.Remove(contactUser);

            // The old links are cleared and saved before any new ones are added, so afterwards the
            // contact holds exactly the ids in the DTO. A null or empty list leaves it with no
            // links of that kind.
            await _context.SaveChangesAsync();


            //  add team to contact
            if (contactDto.teamIds != null && contactDto.teamIds.Any())
            {
                // Each id in the list becomes one link record, and all of them are saved together
                // after the loop.
                foreach (var teamId in contactDto.teamIds)
                {
                    var teamContactRecord = new ContactTeam
                    {
                        ContactId = contact.Id,
                        TeamId = teamId
                    };
                    _context.ContactTeams.Add(teamContactRecord);
                }
                await _context.SaveChangesAsync();
            }

            //  add user to contact
            if (contactDto.userIds != null && contactDto.userIds.Any())
            {
                foreach (var userId in contactDto.userIds)
                {
                    var userConatctRecord = new ContactUser
                    {
                        ContactId = contact.Id,
                        UserId = userId,
                    };
                    _context.ContactUsers.Add(userConatctRecord);
                }
                await _context.SaveChangesAsync();
            }

            // The log entry is written after the commit, so it is not part of the transaction.
            await transaction.CommitAsync();
            // The names are HTML-encoded because the log text is stored as HTML markup.
            await CreatContactLog(authUserId, contact.Id, $"<div><div>Contact updated</div><div style=\"font-weight: 600;\">{System.Net.WebUtility.HtmlEncode(contact.FirstName)} {System.Net.WebUtility.HtmlEncode(contact.LastName)}</div></div>");
            response.StatusCode = 200;
            response.Message = "Contact updated successfully";
            return response;
        }
        catch (Exception ex)
        {
            await transaction.RollbackAsync();
            response.StatusCode = 500;
            // The inner message is preferred because EF Core wraps database errors in a
            // DbUpdateException whose own message is generic.
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    /// <summary>
    /// This is a soft delete: the row is kept and IsDeleted is set. It is refused while any deal is
    /// still linked to the contact.
    /// </summary>
    public async Task<ResponseType> DeleteContact(Guid id)
    {
        var response = new ResponseType();
        var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            Guid authUserId = _jwt.ExtractUserId();
            var user = await _context.Users.FindAsync(authUserId);

            var contact = await _context.Contacts.Include(c => c.ContactDeals).Where(c => c.Id == id).FirstOrDefaultAsync();
            if (contact == null)
            {
                response.StatusCode = 404;
                response.Message = "Contact not found";
                return response;
            }

            // if contact has deals then cannot delete the contact 
            if (contact.ContactDeals.Any())
            {
                response.StatusCode = 409;
                // One deal gives "contact has 1 deal."; three give "contact has 3 deals."
                response.Message = $"Cannot delete this contact, " +
                    $"contact has {contact.ContactDeals.Count()} {(contact.ContactDeals.Count() > 1 ? "deals" : "deal")}.";
                return response;
            }

            // The log entry is written before the deletion flag is saved.
            await CreatContactLog(authUserId, contact.Id, $"<div><div>Contact deleted</div><div style=\"font-weight: 600;\">{System.Net.WebUtility.HtmlEncode(contact.FirstName)} {System.Net.WebUtility.HtmlEncode(contact.LastName)}</div></div>");

            contact.IsDeleted = true;
            _context.Contacts.Update(contact);
            await _context.SaveChangesAsync();
            await transaction.CommitAsync();

            response.StatusCode = 200;
            response.Message = "Contact deleted successfully";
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
    /// Uploads the file to storage first, then records an Attachment row and a log entry. A failed
    /// upload writes nothing to the database.
    /// </summary>
    public async Task<ResponseType> AddAttachment(AddContactAttachmentDto dto)
    {
        var response = new ResponseType();
        var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            Guid authUserId = _jwt.ExtractUserId();
            var user = await _context.Users.FindAsync(authUserId);

            // The path is the configured folder, "/", a new GUID, "_" and the bare file name.
            // Backslashes become slashes so that Path.GetFileName strips Windows-style client
            // directories as well, e.g. "C:\docs\cv.pdf" gives "<folder>/<guid>_cv.pdf". The GUID
            // prefix keeps two uploads with the same name from landing on the same path.
            string filePath = _configuration["FilePaths:ContactAttachments"] + "/" + Guid.NewGuid() + "_" + Path.GetFileName(dto.File.FileName.Replace('\\', '/'));
            // The result is dynamic, so StatusCode is resolved at runtime and its shape is not
            // checked at compile time.
            dynamic uploadResult = await _storageService.UploadAsync(dto.File, filePath);
            // The extension includes the dot (".pdf") and is empty when the name has none.
            string extension = Path.GetExtension(dto.File.FileName);

            if (uploadResult.StatusCode != 200)
            {
                response.StatusCode = 409;
                response.Message = "Unable to upload file, please try again later.";
                return response;
            }

            var attachment = new Attachment
            {
                FilePath = filePath,
                Description = dto.Description,
                FileName = dto.File.FileName,
                FileSize = dto.File.Length,
                ContactId = dto.ContactId,
                UserId = authUserId,
                Extension = extension
            };

            _context.Attachments.Add(attachment);
            await _context.SaveChangesAsync();
            await CreatContactLog(authUserId, dto.ContactId, "<div><div>Uploaded an attachment</div><div style='font-weight: 600;'>" + System.Net.WebUtility.HtmlEncode(dto.File.FileName) + "</div></div>");
            await transaction.CommitAsync();
            response.StatusCode = 200;
            response.Message = "Attachment uploaded successfully.";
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
    /// Loads every attachment of the contact into memory, then formats dates, maps to DTOs,
    /// resolves paths through storage, and searches, sorts and pages the list in memory.
    /// </summary>
    public async Task<ResponseType> GetAttachments(Guid contactId, PaginationFilter paginationFilter, string search, AttachmentSortBy? sortBy)
    {
        var response = new ResponseType();

        try
        {
            var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
            var UserTimezone = _jwt.ExtractTimezone();
            var UserDateFormat = _jwt.ExtractDateFormat();
            var UserTimeFormat = _jwt.ExtractTimeFormat();

            var PrepareResponse = await _context.Attachments
                .AsNoTracking()
                .Include(x => x.User)
                .Where(x => x.ContactId == contactId)
                .OrderBy(x => x.FileName)
                .ToListAsync();

            // Fills the formatted date fields from the user's timezone and formats in the JWT. It
            // has to run before the mapping, which copies FormattedCreatedAt and
            // FormattedUpdatedAt.
            PrepareResponse.ConvertDatesToLocalTime(_timezoneHelper, UserTimezone, UserDateFormat, UserTimeFormat);

            var attachmentsList = PrepareResponse
               .Select(c =>
               {
                   return new ViewAttachmentsDto
                   {
                       Id = c.Id,
                       UserName = c.User != null ? c.User.Name : "",
                       FileName = c.FileName,
                       FilePath = c.FilePath,
                       FileSize = c.FileSize,
                       Description = c.Description,
                       CreatedAt = c.CreatedAt,
                       UpdatedAt = c.UpdatedAt,
                       FormattedCreatedAt = c.FormattedCreatedAt,
                       FormattedUpdatedAt = c.FormattedUpdatedAt,
                   };
               })
               .ToList();

            // 404 is returned only when the contact has no attachments at all. A search that
            // matches nothing still gives 200 with an empty page, because this check runs before
            // the filter.
            if (!attachmentsList.Any())
            {
                response.StatusCode = 404;
                response.Message = "Attachments not found.";
                return response;
            }

            // Each stored path is replaced with the result of GetAsync(path, 30). This runs for
            // every attachment, including those later filtered out or outside the requested page.
            foreach (var attachment in attachmentsList)
                attachment.FilePath = await _storageService.GetAsync(attachment.FilePath, 30);

            if (!string.IsNullOrEmpty(search))
            {
                // Case-insensitive substring match on the file name, so "CV" matches "my_cv.pdf".
                attachmentsList = attachmentsList.Where(a => a.FileName.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
            }

            //  sort the list
            if (sortBy.HasValue)
            {
                // Min sorts by size ascending and any other value sorts descending. With no sortBy
                // the name order from the query stands, and because OrderBy is stable, equal sizes
                // keep that name order.
                attachmentsList = sortBy == AttachmentSortBy.Min
                    ? attachmentsList.OrderBy(x => x.FileSize).ToList()
                    : attachmentsList.OrderByDescending(x => x.FileSize).ToList();
            }

            // Page 2 of size 10 skips 10 items and takes the next 10. pagedData stays a lazy
            // sequence until it is enumerated.
            var pagedData = attachmentsList
                .Skip((filter.PageNumber - 1) * filter.PageSize)
                .Take(filter.PageSize);

            // The total counts the records after the search filter, not every attachment of the
            // contact.
            var totalRecords = attachmentsList.Count;

            response.StatusCode = 200;
            response.Message = "Attachments fetched successfully.";
            // With 25 records, size 10 and page 3: hasNextPage is 30 < 25, which is false, and
            // totalPages is ceil(2.5), which is 3.
            response.Data = new
            {
                hasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                hasPreviousPage = filter.PageNumber > 1,
                pageNumber = filter.PageNumber,
                pageSize = filter.PageSize,
                totalRecords = totalRecords,
                totalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                data = pagedData
            };
            return response;
        }
        catch (Exception e)
        {
            response.StatusCode = 500;
            response.Message = e.InnerException?.Message ?? e.Message;
            return response;
        }
    }


    /// <summary>
    /// Looks the attachment up by its primary key and returns the GetAsync(path, 30) result as
    /// Data.
    /// </summary>
    public async Task<ResponseType> DownloadAttachment(Guid Id)
    {
        try
        {
            var attachment = await _context.Attachments.FindAsync(Id);
            if (attachment == null)
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "Attachment not found"
                };
            }
            string result = await _storageService.GetAsync(attachment.FilePath, 30);
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Attachment downloaded successfully",
                Data = result
            };
        }
        catch (Exception e)
        {
            // Unlike the other methods, this one prefixes the message and uses only the outer
            // exception's message.
            return new ResponseType
            {
                StatusCode = 500,
                Message = "Error while retrieving file: " + e.Message
            };
        }
    }

    /// <summary>
    /// Inserts the note and logs "Added a note" in one transaction; the note text itself does not
    /// go into the log.
    /// </summary>
    public async Task<ResponseType> AddNote(AddContactNoteDto dto)
    {
        var response = new ResponseType();
        var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            Guid authUserId = _jwt.ExtractUserId();
            var user = await _context.Users.FindAsync(authUserId);

            var note = new Note
            {
                ContactId = dto.ContactId,
                UserId = authUserId,
                Notes = dto.note,
            };

            _context.Notes.Add(note);
            await _context.SaveChangesAsync();
            await CreatContactLog(authUserId, dto.ContactId, "Added a note");
            await transaction.CommitAsync();

            response.StatusCode = 200;
            response.Message = "Note added successfully.";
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
}
