using ClosedXML.Excel;
using syreren.Configurations;
using syreren.DTO.Sales;
using syreren.DTO.Sales.ImportDto;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.ServiceWorkers.ImportServiceWorker;
using syreren.Services.Global;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ImportRepo
{
    /// <summary>
    /// The "background" import: an upload is stored and recorded, and the import workers
    /// (ServiceWorkers/ImportServiceWorker) create its rows later and mark the record completed.
    /// </summary>
    public class BackgroundImportPipelineRepo : IImportPipelineRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwt;
        private readonly IGoogleCloudStorageService _storageService;

        public BackgroundImportPipelineRepo(DatabaseContext _dbContext, IJwtToken _jwt, IGoogleCloudStorageService _storageService)
        {
            this._dbContext = _dbContext;
            this._jwt = _jwt;
            this._storageService = _storageService;
        }

        public async Task<ResponseType> GetPipelineListAsync()
        {
            try
            {
                Guid parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(_jwt.ExtractUserId());

                var pipelines = await _dbContext.Pipelines
                    .Where(p => p.UserId == parentId && p.ParentId == null && !p.IsDeleted)
                    .Select(p => new ImportViewDealPipelineResponse
                    {
                        Id = p.Id,
                        Name = p.Name,
                        Boards = p.Boards!.Where(b => !b.IsDeleted).OrderBy(b => b.Index).Select(b => new ImportViewBoardResponse { Id = b.Id, Name = b.Name }).ToList(),
                        Children = p.Children!.Where(c => !c.IsDeleted).Select(c => new ImportViewDealChildrenPipelineResponse
                        {
                            Id = c.Id,
                            Name = c.Name,
                            Boards = c.Boards!.Where(b => !b.IsDeleted).OrderBy(b => b.Index).Select(b => new ImportViewBoardResponse { Id = b.Id, Name = b.Name }).ToList()
                        }).ToList()
                    })
                    .ToListAsync();

                return new ResponseType { StatusCode = 200, Message = "Pipelines fetched successfully.", Data = pipelines };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetPipelineDealListAsync(DealImportDealListRequest request)
        {
            try
            {
                Guid parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(_jwt.ExtractUserId());

                var deals = await _dbContext.Deals
                    .Where(d => d.UserId == parentId && !d.IsDeleted && d.Board!.PipelineId == request.PipelineId)
                    .OrderBy(d => d.Name)
                    .Select(d => new { d.Id, d.Name })
                    .ToListAsync();

                return new ResponseType { StatusCode = 200, Message = "Deals fetched successfully.", Data = deals };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<byte[]?> DownloadDealSampleFileAsync(Guid pipelineId)
        {
            Guid parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(_jwt.ExtractUserId());
            if (!await _dbContext.Pipelines.AnyAsync(p => p.Id == pipelineId && p.UserId == parentId && !p.IsDeleted))
            {
                return null;
            }

            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Deals");
            for (int i = 0; i < DealImportWorker.Columns.Length; i++)
            {
                sheet.Cell(1, i + 1).Value = DealImportWorker.Columns[i];
            }
            using var stream = new MemoryStream();
            workbook.SaveAs(stream);
            return stream.ToArray();
        }

        public async Task<ResponseType> UploadDealFileAsync(UploadDealFileRequest request)
        {
            return await StoreAndRecord(request.DealFile, "deals", (path, extension, userId, parentId) => _dbContext.DealRecords.Add(new DealRecord
            {
                PipelineId = request.PipelineId,
                BoardId = Guid.TryParse(request.BoardId, out var boardId) ? boardId : Guid.Empty,
                FileUrl = path,
                FileExtension = extension,
                UserIds = request.UserIds ?? new List<Guid>(),
                TeamIds = request.TeamIds ?? new List<Guid>(),
                UserId = userId
            }));
        }

        public async Task<ResponseType> UploadOrganizationFileAsync(UploadOrganizationFileRequest request)
        {
            return await StoreAndRecord(request.OrganizationFile, "organizations", (path, extension, userId, parentId) => _dbContext.OrganizationRecords.Add(new OrganizationRecord
            {
                FileUrl = path,
                FileExtension = extension,
                UserIds = request.UserIds ?? new List<Guid>(),
                TeamIds = request.TeamIds ?? new List<Guid>(),
                UserId = userId
            }));
        }

        public async Task<ResponseType> UploadContactFileAsync(UploadContactFileRequest request)
        {
            return await StoreAndRecord(request.ContactFile, "contacts", (path, extension, userId, parentId) => _dbContext.ContactRecords.Add(new ContactRecord
            {
                OrganizationId = Guid.TryParse(request.OrganizationId, out var organizationId) ? organizationId : null,
                FileUrl = path,
                FileExtension = extension,
                UserIds = request.UserIds ?? new List<Guid>(),
                TeamIds = request.TeamIds ?? new List<Guid>(),
                UserId = userId
            }));
        }

        public async Task<ResponseType> UploadActivityFileAsync(UploadActivityFileRequest request)
        {
            return await StoreAndRecord(request.ActivityFile, "activities", (path, extension, userId, parentId) => _dbContext.ActivityRecords.Add(new ActivityRecord
            {
                PipelineId = Guid.TryParse(request.PipelineId, out var pipelineId) ? pipelineId : null,
                DealId = Guid.TryParse(request.DealId, out var dealId) ? dealId : null,
                ParentId = parentId,
                ActivityTypeId = request.ActivityTypeId,
                ActivityStatusId = request.ActivityStatusId,
                FileUrl = path,
                FileExtension = extension,
                UserIds = request.UserIds ?? new List<Guid>(),
                TeamIds = request.TeamIds ?? new List<Guid>(),
                UserId = userId
            }));
        }

        public async Task<ResponseType> UploadPipelineFileAsync(UploadPipelineFileRequest request)
        {
            return await StoreAndRecord(request.PipelineFile, "pipelines", (path, extension, userId, parentId) => _dbContext.PipelineRecords.Add(new PipelineRecord
            {
                FileUrl = path,
                FileExtension = extension,
                UserIds = request.UserIds ?? new List<Guid>(),
                TeamIds = request.TeamIds ?? new List<Guid>(),
                UserId = userId
            }));
        }

        /// <summary>
        /// Stores the file through the storage service and adds its record (IsCompleted false) for
        /// the worker of its kind.
        /// </summary>
        private async Task<ResponseType> StoreAndRecord(IFormFile file, string folder, Action<string, DocTypeEnum, Guid, Guid> addRecord)
        {
            try
            {
                Guid userId = _jwt.ExtractUserId();
                Guid parentId = await new ExtractParentId(_dbContext).GetParentIdAsync(userId);
                string extension = Path.GetExtension(file.FileName).ToLowerInvariant();
                string path = $"imports/{folder}/{Guid.NewGuid()}{extension}";

                var upload = await _storageService.UploadAsync(file, path);
                if (upload.StatusCode != 200)
                {
                    return upload;
                }

                addRecord(path, Enum.Parse<DocTypeEnum>(extension.TrimStart('.'), true), userId, parentId);
                await _dbContext.SaveChangesAsync();

                return new ResponseType { StatusCode = 200, Message = "File uploaded successfully. It will be imported in the background." };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
