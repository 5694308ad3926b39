using syreren.Configurations;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper;
using Microsoft.EntityFrameworkCore;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Imports the uploaded organizations files (OrganizationRecords). Columns, in order:
    /// Name, Email, PhoneNumber, Website, Address, CountryCode, Description.
    /// </summary>
    public class OrganizationImportWorker : BackgroundService
    {
        private readonly ILogger<OrganizationImportWorker> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IGoogleCloudStorageService _storageService;

        public OrganizationImportWorker(ILogger<OrganizationImportWorker> logger, IServiceProvider serviceProvider, IGoogleCloudStorageService storageService)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _storageService = storageService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await DoTheOrganizationImport(stoppingToken);

                // wait 10 minutes
                await Task.Delay(10 * 60 * 1000, stoppingToken);
            }
        }

        public async Task DoTheOrganizationImport(CancellationToken stoppingToken)
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            using var httpClient = new HttpClient();

            foreach (var record in await dbContext.OrganizationRecords.Where(query => query.IsCompleted == false).ToListAsync(stoppingToken))
            {
                try
                {
                    var rows = await ImportFileReader.ReadRowsAsync(httpClient, await _storageService.GetAsync(record.FileUrl, 30), record.FileExtension, stoppingToken);
                    var parentId = await new ExtractParentId(dbContext).GetParentIdAsync(record.UserId);

                    foreach (var row in rows.Where(row => row.Cell(0) != null))
                    {
                        var organization = new Organization
                        {
                            Name = row.Cell(0),
                            Email = row.Cell(1)?.ToLower(),
                            PhoneNumber = row.Cell(2),
                            Website = row.Cell(3),
                            Address = row.Cell(4),
                            CountryCode = row.Cell(5),
                            Description = row.Cell(6),
                            UserId = parentId,
                            CreatedById = record.UserId
                        };
                        dbContext.Organizations.Add(organization);
                        dbContext.OrganizationUsers.AddRange(record.UserIds.Select(userId => new OrganizationUser { Organization = organization, UserId = userId }));
                        dbContext.OrganizationTeams.AddRange(record.TeamIds.Select(teamId => new OrganizationTeam { Organization = organization, TeamId = teamId }));
                    }
                    await dbContext.SaveChangesAsync(stoppingToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "[Organization Import]: Failed to process the uploaded organizations file {File}.", record.FileUrl);
                    dbContext.ChangeTracker.Clear();
                }

                record.IsCompleted = true;
                dbContext.OrganizationRecords.Update(record);
                await dbContext.SaveChangesAsync(stoppingToken);
            }
        }
    }
}
