/*
 * Stores and reads the attachments, notes and activity-log entries of an organization.
 * AddAttachment and AddNote open a transaction on the shared DatabaseContext, save their row, then
 * call CreatOrganizationtLog, which saves a log row on the same context, so both rows commit or
 * roll back together. The read methods load every matching row for the organization untracked with
 * its User. They hand the caller's timezone and date and time formats from the JWT to
 * ConvertDatesToLocalTime, then map to view DTOs, with attachments and notes filtered, sorted and
 * paged in memory. Every method except the log writer reports failure through a ResponseType
 * status code instead of throwing.
 */
using AutoMapper;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Graph.Models.IdentityGovernance;
using Microsoft.IdentityModel.Tokens;
using syreren.Configurations;
using ContactDtos = syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using System.Linq;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class OrganizationRepo(DatabaseContext _context, IJwtToken _jwt, ITimezoneHelper _timezoneHelper, IGoogleCloudStorageService _storageService, IConfiguration _configuration) : IOrganizationRepo
    {
        public async Task<ResponseType> AddAttachment(AddOrganizationAttachmentDto dto)
        {
            var response = new ResponseType();
            // The transaction is opened before any work so that the attachment row and the log row
            // written by CreatOrganizationtLog share it.
            var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // The user id from the token becomes both the uploader stored on the attachment
                // and the author of the log entry.
                Guid authUserId = _jwt.ExtractUserId();
                var authUser = await _context.Users.FindAsync(authUserId);

                // The storage path is the configured prefix, a slash, a 32-character hyphenless
                // GUID, an underscore and the client file name cut to its last segment.
                // Backslashes become slashes first so Path.GetFileName drops Windows-style folders
                // on any host, e.g. "C:\docs\a.pdf" gives "<prefix>/<guid>_a.pdf". The GUID keeps
                // two uploads of the same name apart.
                string filePath = _configuration["FilePaths:OrganizationAttachments"] + "/" + Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(dto.File.FileName.Replace('\\', '/'));

                // The result is dynamic, so StatusCode is bound at runtime; if it cannot be bound,
                // the exception lands in the catch below as a 500.
                dynamic result = await _storageService.UploadAsync(dto.File, filePath);
                // Any storage status other than 200 is reported as 409 and returns before any row
                // is saved.
                if (result.StatusCode != 200) 
                {
                    response.StatusCode = 409;
                    response.Message = "Unable to upload file, please try again later.";
                    return response;
                }

                // FileName keeps the client's name as sent, while FilePath holds the unique
                // storage path. The extension is lower-cased, so "Report.PDF" is stored as ".pdf".
                var attachment = new Attachment
                {
                    FilePath = filePath,
                    FileName = dto.File.FileName,
                    FileSize = dto.File.Length,
                    Extension = Path.GetExtension(dto.File.FileName).ToLower(),
                    OrganizationId = dto.OrganizationId,
                    UserId = authUserId,
                };

                // Description is only assigned when non-empty, so an empty string leaves the
                // entity's default in place.
                if (!string.IsNullOrEmpty(dto.Description))
                {
                    attachment.Description = dto.Description;
                }

                _context.Attachments.Add(attachment);
                // This save runs inside the open transaction and is not durable until the commit
                // below.
                await _context.SaveChangesAsync();

                // The log text is stored as HTML markup, so the user-supplied file name is
                // HTML-encoded before being embedded in it.
                await CreatOrganizationtLog(authUserId, dto.OrganizationId, "<div><div>Uploaded an attachment</div><div style='font-weight: 600;'>"+System.Net.WebUtility.HtmlEncode(dto.File.FileName)+"</div></div>");

                // Commit happens only after both the attachment and its log row are saved.
                await transaction.CommitAsync();
                response.StatusCode = 200;
                response.Message = "Attachment uploaded successfully.";
                return response;
            }
            catch (Exception ex)
            {
                // Rollback discards the attachment and log rows saved in this transaction.
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                // The inner exception's message is preferred because Entity Framework usually
                // wraps the database error in it.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        public async Task<ResponseType> GetAttachments(Guid organizationId, syreren.DTO.Pagination.PaginationFilter paginationFilter, string? search, ContactDtos.AttachmentSortBy? sortBy)
        {
            var response = new ResponseType();
            try
            {
                // Paging below reads this newly constructed filter rather than the argument
                // itself.
                var filter = new syreren.DTO.Pagination.PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                string userTimezone = _jwt.ExtractTimezone();
                string userDateFormat = _jwt.ExtractDateFormat();
                string userTimeFormat = _jwt.ExtractTimeFormat();

                // Every attachment of the organization is loaded newest first; search, sorting and
                // paging all happen afterwards on the in-memory list.
                var attachments = await _context.Attachments.AsNoTracking().Include(x => x.User).AsNoTracking().Where(x => x.OrganizationId == organizationId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                // The Formatted date fields copied into the DTOs below are read after this call,
                // which receives the caller's token settings.
                attachments.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                var attachmentDto = attachments.Select(c => new ContactDtos.ViewAttachmentsDto
                {
                    Id = c.Id,
                    UserName = (c.User != null) ? c.User.Name : "",
                    FileName = c.FileName,
                    FilePath = c.FilePath,
                    FileSize = c.FileSize,
                    FileExtension = c.Extension,
                    Description = c.Description,
                    CreatedAt = c.CreatedAt,
                    UpdatedAt = c.UpdatedAt,
                    FormattedCreatedAt = c.FormattedCreatedAt,
                    FormattedUpdatedAt = c.FormattedUpdatedAt
                }).ToList();

                // 404 means the organization has no attachments at all, as distinct from the 200
                // with an empty list returned when a search matches nothing.
                if (!attachmentDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Attachments not found.";
                    return response;
                }

                foreach (var x in attachmentDto)
                {
                    // Each stored path is swapped for a URL from the storage service, requested
                    // with 30 as its second argument. There is one call per attachment, made
                    // before searching, so rows later filtered out are also requested.
                    string signedUrl = await _storageService.GetAsync(x.FilePath, 30);
                    x.FilePath = signedUrl;
                }

                // Apply search filter on selected properties
                if (!string.IsNullOrEmpty(search))
                {
                    // Case-insensitive substring match on the original file name, e.g. "rep"
                    // matches "Report.PDF".
                    attachmentDto = attachmentDto.Where(a => a.FileName.Contains(search, StringComparison.OrdinalIgnoreCase))
                                                    .ToList();
                }

                // Apply sorting on the order of attachments
                if (sortBy != null)
                {
                    // Min sorts smallest files first; any other value sorts largest first. With no
                    // sortBy, the newest-first order from the query stays.
                    attachmentDto = (sortBy == ContactDtos.AttachmentSortBy.Min) ? attachmentDto.OrderBy(x => x.FileSize).ToList() : attachmentDto.OrderByDescending(x => x.FileSize).ToList();
                }

                // When the search removes every row, the empty list is returned directly, without
                // the pagination envelope.
                if (!attachmentDto.Any())
                {
                    response.StatusCode = 200;
                    response.Message = "No Attachments found against this filter,";
                    response.Data = attachmentDto;
                    return response;
                }


                // Apply pagination
                var attachmentDtos = attachmentDto.Skip((filter.PageNumber - 1) * filter.PageSize)
                                                    .Take(filter.PageSize);

                // The total counts the filtered list, not the page. With 45 matches, PageSize 10
                // and PageNumber 2, rows 11–20 are returned, HasNextPage is 20 < 45, and
                // TotalPages is ceil(4.5) = 5.
                var totalRecords = attachmentDto.Count;

                response.StatusCode = 200;
                response.Message = "Attachments fetched successfully.";
                // CurrentRecords echoes the page size rather than the rows on this page, and data
                // is a deferred Skip/Take over the list, enumerated when the response is
                // serialized.
                response.Data = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    CurrentPage = filter.PageNumber,
                    CurrentRecords = filter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    data = attachmentDtos
                };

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
        /// Returns a URL from the storage service for the attachment's stored path, not the file
        /// bytes.
        /// </summary>
        public async Task<ResponseType> DownloadAttachment(Guid Id)
        {
            try
            {
                // FindAsync looks the attachment up by primary key, and a missing id yields 404.
                var attachment = await _context.Attachments.FindAsync(Id);
                if (attachment == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Attachment not found" };
                }

                string signedUrl = await _storageService.GetAsync(attachment.FilePath, 30);
                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment downloaded successfully",
                    Data = signedUrl
                };
            }
            catch (Exception ex)
            {
                // Return a structured error response
                return new ResponseType { StatusCode = 500, Message = "Error while retrieving file: " + ex.Message };
            }
        }


        public async Task<ResponseType> AddNote(AddOrganizationNoteDto dto)
        {
            var response = new ResponseType();
            // As in AddAttachment, the note and its log row are saved in one transaction.
            var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                var authUser = await _context.Users.FindAsync(authUserId);

                var note = new Note()
                {
                    OrganizationId = dto.OrganizationId,
                    UserId = authUserId,
                    Notes = dto.note
                };

                _context.Notes.Add(note);
                await _context.SaveChangesAsync();
                // The log row is saved on the same context, so it joins the transaction opened
                // above.
                await CreatOrganizationtLog(authUserId, dto.OrganizationId, "Added a note");

                await transaction.CommitAsync();
                response.StatusCode = 200;
                response.Message = "Note added successfully.";
                return response;
            }
            catch (Exception ex)
            {
                // Rollback discards both the note and any log row already saved.
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        public async Task<ResponseType> GetNotes(Guid organizationId, syreren.DTO.Pagination.PaginationFilter paginationFilter, string? search, int? sortBy)
        {
            var response = new ResponseType();
            try
            {
                var filter = new syreren.DTO.Pagination.PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                string userTimezone = _jwt.ExtractTimezone();
                string userDateFormat = _jwt.ExtractDateFormat();
                string userTimeFormat = _jwt.ExtractTimeFormat();

                // Every note of the organization is loaded newest first; search, sort and paging
                // then run in memory.
                var notes = await _context.Notes.AsNoTracking().Include(x => x.User).AsNoTracking().Where(x => x.OrganizationId == organizationId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                notes.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                var noteDto = notes.Select(note => new ContactDtos.ViewContactNotesDto
                {
                    Id = note.Id,
                    UserName = (note.User != null) ? note.User.Name : "",
                    Note = note.Notes,
                    CreatedAt = note.CreatedAt,
                    UpdatedAt = note.UpdatedAt,
                    FormattedCreatedAt = note.FormattedCreatedAt,
                    FormattedUpdatedAt = note.FormattedUpdatedAt,
                }).ToList();
                // 404 is returned only when the organization has no notes. A search matching
                // nothing falls through to a 200 page with TotalRecords 0 and no data.
                if (!noteDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Notes not found.";
                    return response;
                }

                // Apply search filter on selected properties
                if (!string.IsNullOrEmpty(search))
                {
                    // Case-insensitive substring search over the note text.
                    noteDto = noteDto.Where(a => a.Note.Contains(search, StringComparison.OrdinalIgnoreCase))
                                                    .ToList();
                }

                // Apply sorting on the order of Notes
                if (sortBy != null)
                {
                    // sortBy 2 sorts newest first; any other non-null value sorts oldest first,
                    // and null keeps the newest-first query order.
                    noteDto = (sortBy == 2) ? noteDto.OrderByDescending(x => x.CreatedAt).ToList() : noteDto.OrderBy(x => x.CreatedAt).ToList();
                }

                // Apply pagination
                var notesDtos = noteDto.Skip((filter.PageNumber - 1) * filter.PageSize)
                                                    .Take(filter.PageSize);

                // Counts the filtered notes. With 7 matches and PageSize 5, page 1 gives
                // HasNextPage true (5 < 7) and TotalPages 2.
                var totalRecords = noteDto.Count;

                response.StatusCode = 200;
                response.Message = "Notes fetched successfully.";
                response.Data = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    CurrentPage = filter.PageNumber,
                    CurrentRecords = filter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    data = notesDtos
                };

                return response;
            }
            catch(Exception ex)
            {
                response.StatusCode= 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        /// <summary>
        /// Adds and saves one log row on the shared context, so inside a caller's open transaction
        /// it commits or rolls back with the caller's own row. Exceptions are rethrown unchanged so
        /// the caller's catch rolls back.
        /// </summary>
        public async Task CreatOrganizationtLog(Guid authUserId, Guid organizationId, string text)
        {
            try
            {
                var organizationLog = new OrganizationLog()
                {
                    UserId = authUserId,
                    OrganizationId = organizationId,
                    Text = text
                };
                _context.OrganizationsLogs.Add(organizationLog);
                await _context.SaveChangesAsync();
            }
            catch (Exception)
            {
                throw;
            }
        }


        public async Task<ResponseType> GetLogs(Guid organizationId)
        {
            var response = new ResponseType();
            try
            {
                string userTimezone = _jwt.ExtractTimezone();
                string userDateFormat = _jwt.ExtractDateFormat();
                string userTimeFormat = _jwt.ExtractTimeFormat();

                // Loads every log of the organization newest first, with no search or paging.
                var logs = await _context.OrganizationsLogs.AsNoTracking().Include(o => o.User).AsNoTracking().Where(x => x.OrganizationId == organizationId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                logs.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                var logsDto = logs.Select(log => new ContactDtos.ViewContactLogs
                {
                    Id = log.Id,
                    UserName = (log.User != null) ? log.User.Name : "" ,
                    Text = log.Text,
                    CreatedAt = log.CreatedAt,
                    UpdatedAt = log.UpdatedAt,
                    FormattedCreatedAt = log.FormattedCreatedAt,
                    FormattedUpdatedAt = log.FormattedUpdatedAt,
                }).ToList();
                // An organization with no log rows yields 404 rather than an empty list.
                if (!logsDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "logs not found.";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Logs fetched successfully.";
                response.Data = logsDto;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }
    }
}
