using syreren.Configurations;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Helper;
using Microsoft.EntityFrameworkCore;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Imports the uploaded contacts files (ContactRecords), into the record's organization when it
    /// names one. Columns, in order: FirstName, LastName, Email, Phone, Title, CountryCode.
    /// </summary>
    public class ContactImportWorker : BackgroundService
    {
        private readonly ILogger<ContactImportWorker> _logger;
        private readonly IServiceProvider _serviceProvider;
        private readonly IGoogleCloudStorageService _storageService;

        public ContactImportWorker(ILogger<ContactImportWorker> logger, IServiceProvider serviceProvider, IGoogleCloudStorageService storageService)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _storageService = storageService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await DoTheContactImport(stoppingToken);

                // wait 10 minutes
                await Task.Delay(10 * 60 * 1000, stoppingToken);
            }
        }

        public async Task DoTheContactImport(CancellationToken stoppingToken)
        {
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            using var httpClient = new HttpClient();

            foreach (var record in await dbContext.ContactRecords.Where(query => query.IsCompleted == false).ToListAsync(stoppingToken))
            {
                try
                {
                    var rows = await ImportFileReader.ReadRowsAsync(httpClient, await _storageService.GetAsync(record.FileUrl, 30), record.FileExtension, stoppingToken);
                    var parentId = await new ExtractParentId(dbContext).GetParentIdAsync(record.UserId);

                    foreach (var row in rows.Where(row => row.Cell(0) != null))
                    {
                        dbContext.Contacts.Add(new Contact
                        {
                            FirstName = row.Cell(0)!,
                            LastName = row.Cell(1),
                            Email = row.Cell(2)?.ToLower(),
                            Phone = row.Cell(3),
                            Title = row.Cell(4),
                            CountryCode = row.Cell(5) ?? "US-1",
                            IsActive = true,
                            UserId = parentId,
                            OrganizationId = record.OrganizationId,
                            ContactUsers = record.UserIds.Select(userId => new ContactUser { UserId = userId }).ToList(),
                            ContactTeams = record.TeamIds.Select(teamId => new ContactTeam { TeamId = teamId }).ToList()
                        });
                    }
                    await dbContext.SaveChangesAsync(stoppingToken);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "[Contact Import]: Failed to process the uploaded contacts file {File}.", record.FileUrl);
                    dbContext.ChangeTracker.Clear();
                }

                record.IsCompleted = true;
                dbContext.ContactRecords.Update(record);
                await dbContext.SaveChangesAsync(stoppingToken);
            }
        }
    }
}
