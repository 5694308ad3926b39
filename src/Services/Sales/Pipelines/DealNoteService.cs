using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealNoteDto;
using syreren.Models;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Services.Sales.Pipelines
{
    /// <summary>
    /// Notes of the caller's account's deals; each change is written to the deal log.
    /// </summary>
    public class DealNoteService : IDealNoteService
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IDealLogRepo _dealLogRepo;

        public DealNoteService(DatabaseContext _context, IJwtToken _jwt, ITimezoneHelper _timezoneHelper, IDealLogRepo _dealLogRepo)
        {
            this._context = _context;
            this._jwt = _jwt;
            this._timezoneHelper = _timezoneHelper;
            this._dealLogRepo = _dealLogRepo;
        }

        public async Task<ResponseType> AddNote(AddDealNoteDto dto)
        {
            var response = new ResponseType();
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
                if (!await _context.Deals.AnyAsync(d => d.Id == dto.DealId && d.UserId == parentId))
                {
                    response.StatusCode = 404;
                    response.Message = "Deal not found.";
                    return response;
                }

                _context.Notes.Add(new Note { DealId = dto.DealId, UserId = authUserId, Notes = dto.Note });
                await _context.SaveChangesAsync();
                await _dealLogRepo.CreatDealLog(authUserId, dto.DealId, "Added a note");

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

        public async Task<ResponseType> EditNote(Guid Id, UpdateDealNoteDto dto)
        {
            var response = new ResponseType();
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
                var note = await _context.Notes.FirstOrDefaultAsync(n => n.Id == Id && n.DealId != null && n.Deal!.UserId == parentId);
                if (note == null)
                {
                    response.StatusCode = 404;
                    response.Message = "Note not found.";
                    return response;
                }

                note.Notes = dto.Note;
                note.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
                await _dealLogRepo.CreatDealLog(authUserId, note.DealId!.Value, "Updated a note");

                response.StatusCode = 200;
                response.Message = "Note updated successfully.";
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        public async Task<ResponseType> GetNotes(Guid dealId, PaginationFilter paginationFilter, string? search, string? order, string? sortBy)
        {
            var response = new ResponseType();
            try
            {
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(_jwt.ExtractUserId());

                var notes = await _context.Notes.AsNoTracking().Include(x => x.User).Where(x => x.DealId == dealId && x.Deal!.UserId == parentId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                notes.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());

                var noteDto = notes.Select(note => new
                {
                    note.Id,
                    UserName = note.User != null ? note.User.Name : "",
                    Note = note.Notes,
                    note.CreatedAt,
                    note.UpdatedAt,
                    note.FormattedCreatedAt,
                    note.FormattedUpdatedAt
                }).ToList();

                if (!string.IsNullOrEmpty(search))
                {
                    noteDto = noteDto.Where(a => a.Note.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                if (!noteDto.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Notes not found.";
                    return response;
                }

                if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
                {
                    bool asc = order.ToLower() == "asc";
                    switch (sortBy?.ToLower())
                    {
                        case "note":
                            noteDto = asc ? noteDto.OrderBy(n => n.Note).ToList() : noteDto.OrderByDescending(n => n.Note).ToList();
                            break;
                        case "username":
                            noteDto = asc ? noteDto.OrderBy(n => n.UserName).ToList() : noteDto.OrderByDescending(n => n.UserName).ToList();
                            break;
                        case "createddate":
                            noteDto = asc ? noteDto.OrderBy(n => n.CreatedAt).ToList() : noteDto.OrderByDescending(n => n.CreatedAt).ToList();
                            break;
                    }
                }

                int totalRecords = noteDto.Count;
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
                    data = noteDto.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize)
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

        public async Task<ResponseType> DeleteNote(Guid Id)
        {
            var response = new ResponseType();
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
                var note = await _context.Notes.FirstOrDefaultAsync(n => n.Id == Id && n.DealId != null && n.Deal!.UserId == parentId);
                if (note == null)
                {
                    response.StatusCode = 404;
                    response.Message = "Note not found.";
                    return response;
                }

                _context.Notes.Remove(note);
                await _context.SaveChangesAsync();
                await _dealLogRepo.CreatDealLog(authUserId, note.DealId!.Value, "Deleted a note");

                response.StatusCode = 200;
                response.Message = "Note deleted successfully.";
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
