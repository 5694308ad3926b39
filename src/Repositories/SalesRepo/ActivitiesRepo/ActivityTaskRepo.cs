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
    /// Checklist items of an activity; each change is written to the activity log.
    /// </summary>
    public class ActivityTaskRepo : IActivityTaskRepo
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IActivityLogsRepo _activityLogsRepo;

        public ActivityTaskRepo(DatabaseContext context, IJwtToken jwt, ITimezoneHelper timezoneHelper, IActivityLogsRepo activityLogsRepo)
        {
            _context = context;
            _jwt = jwt;
            _timezoneHelper = timezoneHelper;
            _activityLogsRepo = activityLogsRepo;
        }

        public async Task<ResponseType> AddTask(CreateActivityTaskDto dto)
        {
            try
            {
                if (!Guid.TryParse(dto.ActivityId, out var activityId) || !await _context.Activities.AnyAsync(a => a.Id == activityId))
                {
                    return new ResponseType { StatusCode = 404, Message = "Activity not found." };
                }

                var task = new ActivityTask { Name = dto.Name, IsChecked = dto.IsChecked, ActivityId = activityId };
                _context.ActivityTasks.Add(task);
                await _context.SaveChangesAsync();
                await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), activityId, $"<div><div>Added a task</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(task.Name)}</div></div>");
                return new ResponseType { StatusCode = 200, Message = "Task added successfully.", Data = task.Id };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> UpdateTask(Guid Id, CreateActivityTaskDto dto)
        {
            try
            {
                var task = await _context.ActivityTasks.FindAsync(Id);
                if (task == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Task not found." };
                }

                task.Name = dto.Name;
                task.IsChecked = dto.IsChecked;
                task.UpdatedAt = DateTime.UtcNow;
                await _context.SaveChangesAsync();
                if (task.ActivityId != null)
                {
                    await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), task.ActivityId.Value, $"<div><div>Updated a task</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(task.Name)}</div></div>");
                }
                return new ResponseType { StatusCode = 200, Message = "Task updated successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetTasks(Guid activityId, string? search, int? sortBy, PaginationFilter paginationFilter)
        {
            var response = new ResponseType();
            try
            {
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                var query = _context.ActivityTasks.AsNoTracking().Where(x => x.ActivityId == activityId);
                if (!string.IsNullOrEmpty(search))
                {
                    query = query.Where(x => EF.Functions.ILike(x.Name, $"%{search}%"));
                }

                // sortBy 1 orders by name ascending, 2 descending; otherwise the oldest first.
                query = sortBy switch
                {
                    1 => query.OrderBy(x => x.Name),
                    2 => query.OrderByDescending(x => x.Name),
                    _ => query.OrderBy(x => x.CreatedAt)
                };

                var totalRecords = await query.CountAsync();
                var tasks = await query.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).ToListAsync();
                tasks.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());

                response.StatusCode = 200;
                response.Message = "Tasks fetched successfully.";
                response.Data = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    CurrentPage = filter.PageNumber,
                    CurrentRecords = filter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    data = tasks.Select(t => new { t.Id, t.Name, t.IsChecked, t.ActivityId, t.CreatedAt, t.UpdatedAt, t.FormattedCreatedAt, t.FormattedUpdatedAt })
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

        public async Task<ResponseType> DeleteTask(Guid Id)
        {
            try
            {
                var task = await _context.ActivityTasks.FindAsync(Id);
                if (task == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Task not found." };
                }

                _context.ActivityTasks.Remove(task);
                await _context.SaveChangesAsync();
                if (task.ActivityId != null)
                {
                    await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), task.ActivityId.Value, $"<div><div>Deleted a task</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(task.Name)}</div></div>");
                }
                return new ResponseType { StatusCode = 200, Message = "Task deleted successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
