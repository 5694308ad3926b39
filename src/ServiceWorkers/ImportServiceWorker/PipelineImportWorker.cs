using syreren.Configurations;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper;
using Microsoft.EntityFrameworkCore;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Imports the uploaded pipelines files (PipelineRecords). Columns, in order:
    /// Name.
    /// </summary>
    public class PipelineImportWorker : BackgroundService
    {
        private readonly ILogger<PipelineImportWorker> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IGoogleCloudStorageService _storageService;

        public PipelineImportWorker(ILogger<PipelineImportWorker> logger, IServiceProvider serviceProvider, IGoogleCloudStorageService storageService)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _storageService = storageService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await DoThePipelineImport(stoppingToken);

                // wait 10 minutes
                await Task.Delay(10 * 60 * 1000, stoppingToken);
            }
        }

        public async Task DoThePipelineImport(CancellationToken stoppingToken)
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            using var httpClient = new HttpClient();

            foreach (var record in await dbContext.PipelineRecords.Where(query => query.IsCompleted == false).ToListAsync(stoppingToken))
            {
                try
                {
                    var rows = await ImportFileReader.ReadRowsAsync(httpClient, await _storageService.GetAsync(record.FileUrl, 30), record.FileExtension, stoppingToken);
                    var parentId = await new ExtractParentId(dbContext).GetParentIdAsync(record.UserId);

                    foreach (var row in rows.Where(row => row.Cell(0) != null))
                    {
                        dbContext.Pipelines.Add(new Pipeline
                        {
                            Name = row.Cell(0)!,
                            UserId = parentId,
                            PipelineUsers = record.UserIds.Select(userId => new PipelineUser { UserId = userId }).ToList(),
                            PipelineTeams = record.TeamIds.Select(teamId => new PipelineTeam { TeamId = teamId }).ToList()
                        });
                    }
                    await dbContext.SaveChangesAsync(stoppingToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "[Pipeline Import]: Failed to process the uploaded pipelines file {File}.", record.FileUrl);
                    dbContext.ChangeTracker.Clear();
                }

                record.IsCompleted = true;
                dbContext.PipelineRecords.Update(record);
                await dbContext.SaveChangesAsync(stoppingToken);
            }
        }
    }
}
