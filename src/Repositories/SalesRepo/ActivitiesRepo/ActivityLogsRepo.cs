using syreren.Configurations;
using syreren.Models;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public class ActivityLogsRepo : IActivityLogsRepo
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;

        public ActivityLogsRepo(DatabaseContext context, IJwtToken jwt, ITimezoneHelper timezoneHelper)
        {
            _context = context;
            _jwt = jwt;
            _timezoneHelper = timezoneHelper;
        }

        public async Task CreateActivityLog(Guid userId, Guid activityId, string text)
        {
            _context.ActivityLogs.Add(new ActivityLog { UserId = userId, ActivityId = activityId, Text = text });
            await _context.SaveChangesAsync();
        }

        public async Task<ResponseType> GetLogs(Guid activityId)
        {
            var response = new ResponseType();
            try
            {
                var logs = await _context.ActivityLogs.AsNoTracking().Include(x => x.User).Where(x => x.ActivityId == activityId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                logs.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());
                if (!logs.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "logs not found.";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Logs fetched successfully.";
                response.Data = logs.Select(log => new
                {
                    log.Id,
                    UserName = log.User != null ? log.User.Name : "",
                    log.Text,
                    log.CreatedAt,
                    log.UpdatedAt,
                    log.FormattedCreatedAt,
                    log.FormattedUpdatedAt
                }).ToList();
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
