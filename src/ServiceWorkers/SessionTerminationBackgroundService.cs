/*
 * Closes work sessions that are still open past a daily reset time. A timer fires at start and
 * then every minute. Each tick opens its own scope, reads the reset time and a UTC offset from the
 * first company settings row, and works out the current time in that offset. Cached sessions that
 * started before the reset time on that shifted date are closed with their end copied from their
 * start, and their attendance is flagged as late-terminated. An attendance document pointing at
 * the start photo is saved for each one. Any failure in a tick is logged, and the next tick tries
 * again.
 */
using syreren.Configurations;
using syreren.Models;
using syreren.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace syreren.ServiceWorkers;

public class SessionTerminationBackgroundService : IHostedService, IDisposable
{
    private readonly ILogger<SessionTerminationBackgroundService> _logger;
    private Timer _timer;
    private readonly IServiceScopeFactory _serviceScopeFactory;
    private bool _isProcessing = false;

    public SessionTerminationBackgroundService(IServiceScopeFactory serviceScopeFactory, ILogger<SessionTerminationBackgroundService> logger)
    {
        _serviceScopeFactory = serviceScopeFactory;
        _logger = logger;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Session Termination Background Service is starting.");

        // Set the timer to run every 1 minute
        _timer = new Timer(TerminateSessionsAtMidnightUtc, null, TimeSpan.Zero, TimeSpan.FromMinutes(1));

        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Session Termination Background Service is stopping.");
        // Change(Infinite, 0) stops further ticks without releasing the timer; Dispose releases
        // it.
        _timer?.Change(Timeout.Infinite, 0);
        return Task.CompletedTask;
    }

    public void Dispose()
    {
        _timer?.Dispose();
    }
    private async void TerminateSessionsAtMidnightUtc(object state)
    {
        // A new scope per tick gives each run its own DatabaseContext, since the timer callback
        // belongs to no request scope.
        using (var scope = _serviceScopeFactory.CreateScope())
        {
            var context = scope.ServiceProvider.GetRequiredService<DatabaseContext>();
            var cache = scope.ServiceProvider.GetRequiredService<InMemoryOperations>();
            try
            {
            // Only the first settings row is read; with no row, the reset falls back to midnight
            // at UTC+0.
            var settings = await context.CompanySettings.FirstOrDefaultAsync();
            var resetTimezoneOffset = settings?.resetTimezone ?? "UTC+0";
            // Parsed inside the try, so an unparsable resetTime is logged
            // instead of throwing out of the callback.
            var resetDateTime = DateTime.Parse(settings?.resetTime ?? "00:00", System.Globalization.CultureInfo.InvariantCulture);

                // Parse the timezone offset from the string
                var offsetPrefix = resetTimezoneOffset.StartsWith("UTC+") ? 1 : -1;
                // "UTC+5" splits to ["UTC", "5"]: a plain number is hours, and "05:30" is hours
                // and minutes.
                var offsetValue = resetTimezoneOffset.Split('+', '-')[1];
                // Example: "UTC-03:30" gives prefix -1 and "03:30", which TimeSpan.Parse reads as
                // 3.5 hours; any value not starting with "UTC+" counts as negative, and a value
                // with no '+' or '-' has no second part and throws into the catch.
                var offset = offsetValue.Contains(':') ? TimeSpan.Parse(offsetValue) : TimeSpan.FromHours(double.Parse(offsetValue, System.Globalization.CultureInfo.InvariantCulture));

                // Calculate the current time in the specified timezone
                var currentUtcTime = DateTime.UtcNow;
                // With UTC-03:30 at 02:00 UTC, this gives 22:30 on the previous day.
                var currentTimezoneTime = currentUtcTime.Add(TimeSpan.FromTicks(offsetPrefix * offset.Ticks));

                var caches = cache.GetAllCurrentSessions();
                // The cutoff is the shifted current date plus resetTime's time of day: with
                // resetTime "18:00", any cached session that started before 18:00 of the shifted
                // current day is selected.
                var oldsessions = caches.Where(x => x.StartSessionDateTime < currentTimezoneTime.Date.AddHours(resetDateTime.TimeOfDay.TotalHours)).ToList();

                if(oldsessions.Count > 0)
                {
                    await context.SaveChangesAsync();

                    var docs = new List<Document>();

                    foreach (var session in oldsessions)
                    {
                        // One document per closed session records the start photo path under the
                        // attendance id. The Documentation text takes the part of StartPhoto after
                        // the first '_', so a photo name without '_' throws and ends the tick
                        // through the catch.
                        docs.Add(new Document()
                        {
                            Folder = null,
                            DocumentType = "attendances",
                            FileName = $"{Guid.NewGuid()}_attendance",
                            FileContent = $"session-photo/attendances/{session.Attendance!.Id}/{session.StartPhoto}",
                            FolderLocation = null,
                            Status = "reviewed",
                            Documentation = $"Late termination at {session.StartSessionDateTime.ToString("dd MMM yyyy")}. Remarks creator by {session.StartPhoto?.Split('_')[1].ToUpper()}. Photo at Session {session.Session}.",
                            Type = "tasks",
                            ReferenceId = session.Attendance!.JobTradeId,
                            CreatedDate = currentTimezoneTime
                        });

                        // The session is closed as of its own start: the end photo, time and
                        // coordinates copy the start values.
                        session.EndPhoto = session.StartPhoto;
                        session.EndSessionDateTime = session.StartSessionDateTime;
                        session.EndSessionCoordinates = session.StartSessionCoordinates;
                        session.Attendance!.IsSessionActive = false;
                        // Duration runs from the attendance start to this session's start: for
                        // example, 08:00 to 13:15 gives 315 minutes.
                        session.Attendance!.TotalDuration = ((session.StartSessionDateTime - session.Attendance!.StartSessionDateTime).TotalMinutes);
                        session.Attendance!.IsLateTerminated = true;
                    }

                    // All new documents are added together and written by the single save that
                    // follows.
                    await context.Documents.AddRangeAsync(docs);
                    await context.SaveChangesAsync();

                }
                else
                {
                    _logger.LogInformation("-----> Termination Reset Time Is At Non Working Hours. Reset Will Occur At UTC: {time}", currentUtcTime);
                }


                _logger.LogInformation("Sessions terminated successfully at: {time}", DateTime.Now);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occurred while terminating sessions.");
            }
        }
    }

}
