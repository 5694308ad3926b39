using syreren.Configurations;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    /// <summary>
    /// Files of an activity: the bytes go to the storage bucket under FilePaths:ActivityAttachments,
    /// the rows to the Attachments table; each change is written to the activity log.
    /// </summary>
    public class ActivityAttachmentsRepo : IActivityAttachmentsRepo
    {
        private readonly DatabaseContext _context;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;
        private readonly IActivityLogsRepo _activityLogsRepo;
        private readonly IGoogleCloudStorageService _storageService;
        private readonly IConfiguration _configuration;

        public ActivityAttachmentsRepo(DatabaseContext context, IJwtToken jwt, ITimezoneHelper timezoneHelper, IActivityLogsRepo activityLogsRepo, IGoogleCloudStorageService storageService, IConfiguration configuration)
        {
            _context = context;
            _jwt = jwt;
            _timezoneHelper = timezoneHelper;
            _activityLogsRepo = activityLogsRepo;
            _storageService = storageService;
            _configuration = configuration;
        }

        public async Task<ResponseType> AddAttachment(AddActivityAttachmentDto dto)
        {
            var activityId = Guid.Parse(dto.ActivityId);
            if (!await _context.Activities.AnyAsync(a => a.Id == activityId))
            {
                return new ResponseType { StatusCode = 404, Message = "Activity not found." };
            }
            return await SaveAttachment(new Attachment { ActivityId = activityId }, dto, "Uploaded an attachment");
        }

        public async Task<ResponseType> UpdateAttachment(Guid Id, AddActivityAttachmentDto dto)
        {
            var activityId = Guid.Parse(dto.ActivityId);
            var attachment = await _context.Attachments.FirstOrDefaultAsync(a => a.Id == Id && a.ActivityId == activityId);
            if (attachment == null)
            {
                return new ResponseType { StatusCode = 404, Message = "Attachment not found." };
            }
            return await SaveAttachment(attachment, dto, "Replaced an attachment");
        }

        // Uploads the file, then adds or updates the row and logs the change.
        private async Task<ResponseType> SaveAttachment(Attachment attachment, AddActivityAttachmentDto dto, string logText)
        {
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                string filePath = _configuration["FilePaths:ActivityAttachments"] + "/" + Guid.NewGuid() + "_" + Path.GetFileName(dto.File.FileName.Replace('\\', '/'));

                var uploadResult = await _storageService.UploadAsync(dto.File, filePath);
                if (uploadResult.StatusCode != 200)
                {
                    return new ResponseType { StatusCode = 409, Message = "Unable to upload file, please try again later." };
                }

                attachment.FilePath = filePath;
                attachment.FileName = dto.File.FileName;
                attachment.FileSize = dto.File.Length;
                attachment.Extension = Path.GetExtension(dto.File.FileName).ToLower();
                attachment.Description = dto.Description;
                attachment.UserId = authUserId;
                attachment.UpdatedAt = DateTime.UtcNow;
                if (attachment.Id == Guid.Empty)
                {
                    _context.Attachments.Add(attachment);
                }
                await _context.SaveChangesAsync();

                await _activityLogsRepo.CreateActivityLog(authUserId, attachment.ActivityId.Value, $"<div><div>{logText}</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(dto.File.FileName)}</div></div>");
                return new ResponseType { StatusCode = 200, Message = "Attachment uploaded successfully.", Data = attachment.Id };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> DeleteAttachment(Guid Id, Guid ActivityId)
        {
            try
            {
                var attachment = await _context.Attachments.FirstOrDefaultAsync(a => a.Id == Id && a.ActivityId == ActivityId);
                if (attachment == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Attachment not found." };
                }

                _context.Attachments.Remove(attachment);
                await _context.SaveChangesAsync();
                await _activityLogsRepo.CreateActivityLog(_jwt.ExtractUserId(), ActivityId, $"<div><div>Deleted an attachment</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(attachment.FileName)}</div></div>");
                return new ResponseType { StatusCode = 200, Message = "Attachment deleted successfully." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetAttachments(Guid activityId, PaginationFilter paginationFilter, string? search, AttachmentSortBy? sortBy)
        {
            var response = new ResponseType();
            try
            {
                var filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                var attachments = await _context.Attachments.AsNoTracking().Include(x => x.User).Where(x => x.ActivityId == activityId).OrderByDescending(x => x.CreatedAt).ToListAsync();
                if (!attachments.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Attachments not found.";
                    return response;
                }
                attachments.ConvertDatesToLocalTime(_timezoneHelper, _jwt.ExtractTimezone(), _jwt.ExtractDateFormat(), _jwt.ExtractTimeFormat());

                if (!string.IsNullOrEmpty(search))
                {
                    attachments = attachments.Where(a => a.FileName.Contains(search, StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // Min lists the smallest files first, Max the largest.
                if (sortBy != null)
                {
                    attachments = (sortBy == AttachmentSortBy.Min) ? attachments.OrderBy(x => x.FileSize).ToList() : attachments.OrderByDescending(x => x.FileSize).ToList();
                }

                var page = new List<object>();
                foreach (var c in attachments.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize))
                {
                    page.Add(new
                    {
                        c.Id,
                        UserName = c.User != null ? c.User.Name : "",
                        c.FileName,
                        FilePath = await _storageService.GetAsync(c.FilePath, 30),
                        c.FileSize,
                        FileExtension = c.Extension,
                        c.Description,
                        c.CreatedAt,
                        c.UpdatedAt,
                        c.FormattedCreatedAt,
                        c.FormattedUpdatedAt
                    });
                }

                var totalRecords = attachments.Count;
                response.StatusCode = 200;
                response.Message = "Attachments fetched successfully.";
                response.Data = new
                {
                    HasNextPage = filter.PageNumber * filter.PageSize < totalRecords,
                    HasPreviousPage = filter.PageNumber > 1,
                    CurrentPage = filter.PageNumber,
                    CurrentRecords = filter.PageSize,
                    TotalRecords = totalRecords,
                    TotalPages = (int)Math.Ceiling((double)totalRecords / filter.PageSize),
                    data = page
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

        public async Task<ResponseType> DownloadAttachment(Guid Id)
        {
            try
            {
                var attachment = await _context.Attachments.FirstOrDefaultAsync(a => a.Id == Id && a.ActivityId != null);
                if (attachment == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Attachment not found" };
                }

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Attachment downloaded successfully",
                    Data = await _storageService.GetAsync(attachment.FilePath, 30)
                };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = "Error while retrieving file: " + ex.Message };
            }
        }
    }
}
