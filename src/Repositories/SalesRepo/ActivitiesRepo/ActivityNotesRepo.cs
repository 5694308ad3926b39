using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Models;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    /// <summary>
    /// Notes of an activity, kept in the Notes table; each change is written to the activity log.
    /// </summary>
    public class ActivityNotesRepo : IActivityNotesRepo
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IActivityLogsRepo _activityLogsRepo;

        public ActivityNotesRepo(DatabaseContext context, IJwtToken jwt, ITimezoneHelper timezoneHelper, IActivityLogsRepo activityLogsRepo)
        {
            _context = context;
            _jwt = jwt;
            _timezoneHelper = timezoneHelper;
            _activityLogsRepo = activityLogsRepo;
        }

        public async Task<ResponseType> AddNotes(AddActivityNoteDto dto)
        {
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                var activityId = Guid.Parse(dto.ActivityId);
                if (!await _context.Activities.AnyAsync(a => a.Id == activityId))
                {
                    return new ResponseType { StatusCode = 404, Message = "Activity not found." };
                }

                _context.Notes.Add(new Note { ActivityId = activityId, UserId = authUserId, Notes = dto.Note });
                await _context.SaveChangesAsync();
                await _activityLogsRepo.CreateActivityLog(authUserId, activityId, "Added a note");
                return new ResponseType { StatusCode = 200, Message = "Note added successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> UpdateNotes(Guid Id, UpdateActivityNoteDto dto)
        {
            try
            {
                var note = await _context.Notes.FirstOrDefaultAsync(n => n.Id == Id && n.ActivityId != null);
                if (note == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Note not found." };
                }

                note.Notes = dto.Note;
                note.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
                await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), note.ActivityId.Value, "Updated a note");
                return new ResponseType { StatusCode = 200, Message = "Note updated successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetNotes(Guid activityId, PaginationFilter paginationFilter, string? search, int? sortBy)
        {
            var response = new ResponseType();
            try
            {
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                var notes = await _context.Notes.AsNoTracking().Include(x => x.User).Where(x => x.ActivityId == activityId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                if (!notes.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Notes not found.";
                    return response;
                }
                notes.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());

                if (!string.IsNullOrEmpty(search))
                {
                    notes = notes.Where(n => n.Notes.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // sortBy 2 lists the newest first, any other value the oldest first.
                if (sortBy != null)
                {
                    notes = (sortBy == 2) ? notes.OrderByDescending(x => x.CreatedAt).ToList() : notes.OrderBy(x => x.CreatedAt).ToList();
                }

                var totalRecords = notes.Count;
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
                    data = notes.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).Select(note => new
                    {
                        note.Id,
                        UserName = note.User != null ? note.User.Name : "",
                        Note = note.Notes,
                        note.CreatedAt,
                        note.UpdatedAt,
                        note.FormattedCreatedAt,
                        note.FormattedUpdatedAt
                    })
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

        public async Task<ResponseType> DeleteNotes(Guid Id)
        {
            try
            {
                var note = await _context.Notes.FirstOrDefaultAsync(n => n.Id == Id && n.ActivityId != null);
                if (note == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Note not found." };
                }

                _context.Notes.Remove(note);
                await _context.SaveChangesAsync();
                await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), note.ActivityId.Value, "Deleted a note");
                return new ResponseType { StatusCode = 200, Message = "Note deleted successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
