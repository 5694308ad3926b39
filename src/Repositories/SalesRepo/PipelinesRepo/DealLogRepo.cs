using syreren.Configurations;
using syreren.DTO.Sales.PipelineDto.DealLogDto;
using syreren.Models;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public class DealLogRepo : IDealLogRepo
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;

        public DealLogRepo(DatabaseContext _context, IJwtToken _jwt, ITimezoneHelper _timezoneHelper)
        {
            this._context = _context;
            this._jwt = _jwt;
            this._timezoneHelper = _timezoneHelper;
        }

        public async Task CreatDealLog(Guid userId, Guid dealId, string recordNote)
        {
            var dealLog = new DealLog
            {
                UserId = userId,
                DealId = dealId,
                Text = recordNote
            };
            _context.DealLogs.Add(dealLog);
            await _context.SaveChangesAsync();
        }

        public async Task<ResponseType> GetLogs(Guid dealId)
        {
            var response = new ResponseType();
            try
            {
                string userTimezone = _jwt.ExtractTimezone();
                string userDateFormat = _jwt.ExtractDateFormat();
                string userTimeFormat = _jwt.ExtractTimeFormat();

                var logs = await _context.DealLogs.AsNoTracking().Include(o => o.User).Where(x => x.DealId == dealId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                // DealLog redeclares CreatedAt; the extension reads BaseModel's, so hand the stored value on.
                logs.ForEach(log => ((BaseModel)log).CreatedAt = log.CreatedAt);
                logs.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                var logsDto = logs.Select(log => new ViewDealLogDto
                {
                    Id = log.Id,
                    UserName = log.User != null ? log.User.Name : "",
                    Text = log.Text,
                    CreatedAt = log.CreatedAt,
                    UpdatedAt = log.UpdatedAt,
                    FormattedCreatedAt = log.FormattedCreatedAt,
                    FormattedUpdatedAt = log.FormattedUpdatedAt
                }).ToList();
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
