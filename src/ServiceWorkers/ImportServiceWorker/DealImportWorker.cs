using syreren.Configurations;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper;
using Microsoft.EntityFrameworkCore;
using System.Globalization;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Imports the uploaded deals files (DealRecords) into the record's board, or the first board
    /// of its pipeline when the upload named none.
    /// </summary>
    public class DealImportWorker : BackgroundService
    {
        /// <summary>
        /// The columns of a deals file, in order: the header row of the sample file.
        /// </summary>
        public static readonly string[] Columns = { "Name", "Amount", "ClosingDate", "Description" };

        private readonly ILogger<DealImportWorker> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IGoogleCloudStorageService _storageService;

        public DealImportWorker(ILogger<DealImportWorker> logger, IServiceProvider serviceProvider, IGoogleCloudStorageService storageService)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _storageService = storageService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await DoTheDealImport(stoppingToken);

                // wait 10 minutes
                await Task.Delay(10 * 60 * 1000, stoppingToken);
            }
        }

        public async Task DoTheDealImport(CancellationToken stoppingToken)
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            using var httpClient = new HttpClient();

            foreach (var record in await dbContext.DealRecords.Where(query => query.IsCompleted == false).ToListAsync(stoppingToken))
            {
                try
                {
                    var rows = await ImportFileReader.ReadRowsAsync(httpClient, await _storageService.GetAsync(record.FileUrl, 30), record.FileExtension, stoppingToken);
                    var parentId = await new ExtractParentId(dbContext).GetParentIdAsync(record.UserId);
                    var boardId = record.BoardId != Guid.Empty ? record.BoardId : await dbContext.Boards
                        .Where(b => b.PipelineId == record.PipelineId && !b.IsDeleted)
                        .OrderBy(b => b.Index).Select(b => b.Id).FirstOrDefaultAsync(stoppingToken);
                    var index = await dbContext.Deals.Where(d => d.BoardId == boardId).MaxAsync(d => (int?)d.Index, stoppingToken) ?? -1;

                    foreach (var row in rows.Where(row => row.Cell(0) != null))
                    {
                        dbContext.Deals.Add(new Deal
                        {
                            Name = row.Cell(0)!,
                            Amount = double.TryParse(row.Cell(1), NumberStyles.Any, CultureInfo.InvariantCulture, out var amount) ? amount : null,
                            ClosingDate = DateTime.TryParse(row.Cell(2), CultureInfo.InvariantCulture, out var closingDate) ? closingDate.Date : default,
                            Description = row.Cell(3) ?? string.Empty,
                            BoardId = boardId,
                            Index = ++index,
                            UserId = parentId,
                            DealUsers = record.UserIds.Select(userId => new DealUser { UserId = userId }).ToList(),
                            DealTeams = record.TeamIds.Select(teamId => new DealTeam { TeamId = teamId }).ToList()
                        });
                    }
                    await dbContext.SaveChangesAsync(stoppingToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "[Deal Import]: Failed to process the uploaded deals file {File}.", record.FileUrl);
                    dbContext.ChangeTracker.Clear();
                }

                record.IsCompleted = true;
                dbContext.DealRecords.Update(record);
                await dbContext.SaveChangesAsync(stoppingToken);
            }
        }
    }
}
