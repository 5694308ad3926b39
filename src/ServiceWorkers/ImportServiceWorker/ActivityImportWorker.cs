/*
 * Polls the database for activity import requests that are not yet completed, downloads each
 * request's uploaded file from cloud storage and turns its rows into activity entities.
 * DoTheActivityImport picks the parser by the request's file extension: CSV text goes through
 * CsvHelper into ActivityRecordDto objects, and XLS or XLSX sheets are read column by column into
 * the same DTO. ProcessActivities then saves one activity per row and links it to the request's
 * users and teams. For repeating rows it calls CreateRepeatActivities, which steps dates with
 * GetNextOccurrenceDate and saves copies sharing the row's group id. Each request is marked
 * completed once its file has been handled, whether or not its rows were saved.
 */
using CsvHelper;
using CsvHelper.Configuration;
using syreren.Configurations;
using syreren.DTO.Imports;
using syreren.Models;
using syreren.Services.Global;
using syreren.Utils.Enums;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace syreren.ServiceWorkers.ImportServiceWorker
{
    /// <summary>
    /// Runs as a hosted background service for the lifetime of the host. It keeps no per-request
    /// state between passes, so each pass creates its own scope and database context.
    /// </summary>
    public class ActivityImportWorker: BackgroundService
    {
        private readonly ILogger<ActivityImportWorker> _logger;
        /// <summary>
        /// Used to open a service scope per pass, so the database context is resolved from that
        /// scope rather than injected into this long-lived worker.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly IConfiguration _configuration;
        /// <summary>
        /// Turns a request's stored file reference into a URL that the worker then downloads with
        /// HttpClient.
        /// </summary>
        private readonly IGoogleCloudStorageService _storageService;

        public ActivityImportWorker(ILogger<ActivityImportWorker> logger, IServiceProvider serviceProvider, IConfiguration configuration, IGoogleCloudStorageService storageService)
        {
            _logger = logger;
            _serviceProvider = serviceProvider;
            _configuration = configuration;
            _storageService = storageService;
        }

        /// <summary>
        /// Loops until the host stops, running one import pass and then pausing ten minutes.
        /// Cancellation during the delay throws out of Task.Delay and ends the loop. An exception
        /// escaping DoTheActivityImport also ends it, since nothing here catches it.
        /// </summary>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await DoTheActivityImport(stoppingToken);

                // wait 10 minutes
                await Task.Delay(10 * 60 * 1000, stoppingToken);
            }
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
        }

        /// <summary>
        /// Handles every pending request in one pass, in the order the query returns them. A
        /// download or parse failure is caught per request, so one bad file does not stop the
        /// others. The request is still flagged completed afterwards and is not picked up again.
        /// </summary>
        public async Task DoTheActivityImport(CancellationToken stoppingToken)
        {
            // The scope and its context live for the whole pass, so entities added here and in the
            // helper methods are all tracked by the same context.
            using var scope = _serviceProvider.CreateScope();
            var dbContext = scope.ServiceProvider.GetRequiredService<DatabaseContext>();

            var records = await dbContext.ActivityRecords
                .Where(query => query.IsCompleted == false)
                .ToListAsync(stoppingToken);

            if (records.Count > 0)
            {
                // One client is shared by every download in this pass and is disposed when the
                // pass ends.
                using var httpClient = new HttpClient();

                foreach (var record in records)
                {
                    // The returned value is used below as a downloadable URL, and the second
                    // argument is passed through as given.
                    var fileUrl = await _storageService.GetAsync(record.FileUrl, 30);

                    // Stays empty if the text download fails. The CSV branch then reads no rows
                    // and saves nothing, and the request is still marked completed.
                    var data = string.Empty;
                    try
                    {
                        data = await httpClient.GetStringAsync(fileUrl, stoppingToken);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }

                    // A request whose extension is neither CSV nor XLS/XLSX matches no branch
                    // below and is marked completed with no activities created.
                    if (record.FileExtension == DocTypeEnum.Csv)
                    {
                        // CsvHelper matches header names to ActivityRecordDto properties and
                        // converts values with the invariant culture.
                        using (var reader = new StringReader(data))
                        using (var csv = new CsvReader(reader, new CsvConfiguration(CultureInfo.InvariantCulture)))
                        {
                            try
                            {
                                // ToList reads the whole file before any row is saved, so a row
                                // that cannot be converted throws here and nothing from the file
                                // is stored.
                                var activities = csv.GetRecords<ActivityRecordDto>().ToList();
                                // A parse error inside ProcessActivities also lands in the catch
                                // below, but rows saved before the failing one stay in the
                                // database because each row is saved on its own.
                                await ProcessActivities(activities, record, dbContext, stoppingToken);
                            }
                            catch (Exception e)
                            {
                                _logger.LogInformation($"############################################# ---- [Organization Import]: Failed to process the uploaded deals file.");
                            }
                        }
                    }

                    if (record.FileExtension == DocTypeEnum.Xls || record.FileExtension == DocTypeEnum.Xlsx)
                    {
                        try
                        {
                            // The spreadsheet is fetched again as raw bytes, because the text
                            // download above does not suit binary workbook content.
                            var bytes = await httpClient.GetByteArrayAsync(fileUrl, stoppingToken);

                            using var stream = new MemoryStream(bytes);
                            // ExcelDataReader needs the code-pages encoding provider on .NET to
                            // decode text in legacy XLS files.
                            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                            // The factory detects the XLS or XLSX format from the stream content,
                            // so both extensions share this path.
                            using var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream);
                            try
                            {
                                var checkCsv = new List<ActivityRecordDto>();
                                // Iterates over every sheet in the workbook, with NextResult
                                // moving to the next one, and collects rows from all sheets into
                                // one list.
                                do
                                {
                                    while (reader.Read())
                                    {
                                        // Depth is the row index within the current sheet, so the
                                        // first row of every sheet is skipped as the header.
                                        if (reader.Depth == 0) continue;
                                        // Rows whose first column, the activity name, is empty are
                                        // ignored, which also drops blank trailing rows.
                                        if (reader.GetValue(0) == null) continue;

                                        // Read and process the row data
                                        var repeat = false;
                                        var reminder = false;
                                        var allDay = false;
                                        // Fixed column layout: 0 name, 1 due date, 2 repeat, 3
                                        // reminder, 4 all-day flag, 5 start, 6 end, 7 repeat
                                        // interval, 8 repeat until, 9 reminder type, 10 reminder
                                        // time, 11 priority, 12 expected outcome, 13 actual
                                        // outcome, 14 description.
                                        var repeatValue = reader.GetValue(2);
                                        var reminderValue = reader.GetValue(3);
                                        var allDayValue = reader.GetValue(4);

                                        // A blank cell leaves its flag false. Convert.ToBoolean
                                        // accepts booleans, numbers (non-zero is true) and the
                                        // strings "True"/"False". Any other text throws
                                        // FormatException, which the catch below takes, so no row
                                        // of the file is saved.
                                        if (repeatValue != null)
                                        {
                                            repeat = Convert.ToBoolean(repeatValue);
                                        }

                                        if (reminderValue != null)
                                        {
                                            reminder = Convert.ToBoolean(reminderValue);
                                        }

                                        if (allDayValue != null)
                                        {
                                            allDay = Convert.ToBoolean(allDayValue);
                                        }

                                        // The all-day cell fills ActivityIsSetTimeAndDuration.
                                        // Cell values become strings so that the same parsing in
                                        // ProcessActivities serves both formats. A date cell read
                                        // as DateTime is turned into text with the current culture
                                        // and later parsed back with it.
                                        var newActivity = new ActivityRecordDto
                                        {
                                            ActivityName = reader.GetValue(0).ToString()!,
                                            ActivityDueDate = reader.GetValue(1)?.ToString(),
                                            ActivityIsSetTimeAndDuration = allDay,
                                            ActivityIsRepeat = repeat,
                                            ActivityIsReminder = reminder,
                                            ActivityStartTime = reader.GetValue(5)?.ToString(),
                                            ActivityEndTime = reader.GetValue(6)?.ToString(),
                                            ActivityRepeatInterval = reader.GetValue(7)?.ToString(),
                                            ActivityRepeatUntil = reader.GetValue(8)?.ToString(),
                                            ActivityReminderOnDueDate = reader.GetValue(9)?.ToString(),
                                            ActivityReminderOnTime = reader.GetValue(10)?.ToString(),
                                            ActivityPriority = reader.GetValue(11)?.ToString(),
                                            ActivityExpectedOutcome = reader.GetValue(12)?.ToString(),
                                            ActivityActualOutcome = reader.GetValue(13)?.ToString(),
                                            ActivityDescription = reader.GetValue(14)?.ToString()
                                        };

                                        checkCsv.Add(newActivity);
                                    }
                                } while (reader.NextResult());

                                // Called only after every sheet was read without error, so one bad
                                // cell anywhere means no rows from this file are saved.
                                await ProcessActivities(checkCsv, record, dbContext, stoppingToken);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine(e);
                            }

                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e);
                        }
                    }

                    // Runs after both branches whatever their outcome. Saving here also flushes
                    // any tracked changes not yet saved.
                    record.IsCompleted = true;
                    dbContext.ActivityRecords.Update(record);
                    await dbContext.SaveChangesAsync(stoppingToken);
                }
            }
        }

        /// <summary>
        /// Creates one activity per DTO and saves it at once, so its generated Id exists before
        /// users and teams are linked. Rows are handled in list order. The first parse exception
        /// stops the loop and propagates to the caller, leaving earlier rows stored. The owner is
        /// the request's ParentId, while its UserId only selects whose settings supply the time
        /// zone.
        /// </summary>
        private async Task ProcessActivities(List<ActivityRecordDto> records, ActivityRecord record, DatabaseContext dbContext, CancellationToken stoppingToken)
        {
            foreach (var item in records)
            {
                // A fresh group id per row ties the activity to its own recurring copies, not to
                // other rows.
                var groupId = Guid.NewGuid();

                // Looked up again for every row. Its time zone is read only on the repeat path
                // below.
                var user = await dbContext.UserSettings.Where(query => query.UserId == record.UserId).FirstOrDefaultAsync(stoppingToken);

                var newActivity = new Models.Activity
                {
                    Name = item.ActivityName,
                    UserId = record.ParentId,
                    GroupId = groupId,
                    ActivityTypeId = record.ActivityTypeId
                };

                if (record.DealId.HasValue)
                {
                    newActivity.DealId = record.DealId;
                }

                if (record.ActivityStatusId.HasValue)
                {
                    newActivity.ActivityStatusId = record.ActivityStatusId;
                }

                // Date strings go through DateTime.Parse with the current culture, and text it
                // cannot read throws, ending the import of this file. Only the date part is kept
                // for the due date.
                if (!string.IsNullOrEmpty(item.ActivityDueDate))
                {
                    newActivity.Date = DateTime.Parse(item.ActivityDueDate).Date;
                }

                // Only the time of day is kept: "09:30" gives a StartTime of 09:30, and any date
                // part in the cell is dropped.
                if (!string.IsNullOrEmpty(item.ActivityStartTime))
                {
                    var startTime = DateTime.Parse(item.ActivityStartTime);
                    newActivity.StartTime = TimeOnly.FromDateTime(startTime);
                }

                if (!string.IsNullOrEmpty(item.ActivityEndTime))
                {
                    var endTime = DateTime.Parse(item.ActivityEndTime);
                    newActivity.EndTime = TimeOnly.FromDateTime(endTime);
                }

                if (!string.IsNullOrEmpty(item.ActivityReminderOnTime))
                {
                    var reminder = DateTime.Parse(item.ActivityReminderOnTime);
                    newActivity.ReminderTime = TimeOnly.FromDateTime(reminder);
                }

                // The reminder type column must hold an integer string, since int.Parse throws on
                // any other text.
                if (!string.IsNullOrEmpty(item.ActivityReminderOnDueDate))
                {
                    newActivity.ReminderType = int.Parse(item.ActivityReminderOnDueDate);
                }

                // Enum.TryParse is case-sensitive here and also accepts numeric text, so "2"
                // yields value 2 even if no member defines it. Unmatched text falls back to Low,
                // and a blank cell leaves Priority unset.
                if (!string.IsNullOrEmpty(item.ActivityPriority))
                {
                    if (Enum.TryParse<ActivityPriority>(item.ActivityPriority, out var parsedEnum))
                    {
                        newActivity.Priority = parsedEnum;
                    }
                    else
                    {
                        newActivity.Priority = ActivityPriority.Low;
                    }
                }

                // Follows the same parsing rule as priority but falls back to Everyday. A blank
                // interval leaves RepeatType null, which makes GetNextOccurrenceDate throw if the
                // row is marked as repeating.
                if (!string.IsNullOrEmpty(item.ActivityRepeatInterval))
                {
                    if (Enum.TryParse<ActivityRepeat>(item.ActivityRepeatInterval, out var parsedEnum))
                    {
                        newActivity.RepeatType = parsedEnum;
                    }
                    else
                    {
                        newActivity.RepeatType = ActivityRepeat.Everyday;
                    }
                }

                // Stored with its time part, unlike the due date, while CreateRepeatActivities
                // compares only the date.
                if (!string.IsNullOrEmpty(item.ActivityRepeatUntil))
                {
                    var repeatUntil = DateTime.Parse(item.ActivityRepeatUntil);
                    newActivity.RepeatUntil = repeatUntil;
                }

                if (!string.IsNullOrEmpty(item.ActivityExpectedOutcome))
                {
                    newActivity.ExpectedOutcome = item.ActivityExpectedOutcome;
                }

                if (!string.IsNullOrEmpty(item.ActivityDescription))
                {
                    newActivity.Description = item.ActivityDescription;
                }

                if (!string.IsNullOrEmpty(item.ActivityActualOutcome))
                {
                    newActivity.ActualOutcome = item.ActivityActualOutcome;
                }

                // Saved per row so that newActivity.Id is populated for the link rows and copies
                // below.
                dbContext.Activities.Add(newActivity);
                await dbContext.SaveChangesAsync(stoppingToken);

                // A null or empty list leaves the activity without user links, and the same
                // applies to teams below.
                if (record.UserIds != null && record.UserIds.Count > 0)
                {
                    await AssignActivityToUsers(record.UserIds, newActivity.Id, dbContext);
                }

                if (record.TeamIds != null && record.TeamIds.Count > 0)
                {
                    await AssignActivityToTeams(record.TeamIds, newActivity.Id, dbContext);
                }

                // Copies are made only when the row is flagged repeating and has an end date. A
                // due date is also needed, because CreateRepeatActivities parses it without a
                // check.
                if (item.ActivityIsRepeat && !string.IsNullOrEmpty(item.ActivityRepeatUntil))
                {
                    var recurringActivities = await CreateRepeatActivities(item, record, newActivity, record.ParentId, user.TimeZone!, groupId, dbContext);

                    if (record.UserIds != null && record.UserIds.Count > 0)
                    {
                        await AssignRepeatActivitiesToUsers(record.UserIds, recurringActivities, dbContext);
                    }

                    if (record.TeamIds != null && record.TeamIds.Count > 0)
                    {
                        await AssignRepeatActivitiesToTeams(record.TeamIds, recurringActivities, dbContext);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the activity's user links. Existing rows for the id are deleted and saved
        /// first, then one ActivityUser per id in the list is added. For a just-created activity
        /// the delete finds nothing.
        /// </summary>
        private async Task AssignActivityToUsers(List<Guid> userIds, Guid activityId, DatabaseContext dbContext)
        {
            var activityUsers = await dbContext.ActivityUsers.Where(x => x.ActivityId == activityId).ToListAsync();

            dbContext.ActivityUsers.RemoveRange(activityUsers);
            await dbContext.SaveChangesAsync();

            var mapActivityUsers = userIds.Select(userId => new ActivityUser
            {
                ActivityId = activityId,
                UserId = userId
            }).ToList();

            dbContext.ActivityUsers.AddRange(mapActivityUsers);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Uses the same replace pattern as AssignActivityToUsers, but for ActivityTeam rows.
        /// </summary>
        private async Task AssignActivityToTeams(List<Guid> teamIds, Guid activityId, DatabaseContext dbContext)
        {
            var teams = await dbContext.ActivityTeams.Where(x => x.ActivityId == activityId).ToListAsync();
            dbContext.ActivityTeams.RemoveRange(teams);
            await dbContext.SaveChangesAsync();

            var mapTeams = teamIds.Select(teamId => new ActivityTeam
            {
                ActivityId = activityId,
                TeamId = teamId
            }).ToList();

            dbContext.ActivityTeams.AddRange(mapTeams);
            await dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Links every copy to every user in one batch. With 4 copies and 3 users it adds 12 rows,
        /// after removing any existing links for those copies.
        /// </summary>
        private async Task AssignRepeatActivitiesToUsers(List<Guid> userIds, List<Models.Activity> repeatActivities, DatabaseContext _dbContext)
        {
            var activityIds = repeatActivities.Select(a => a.Id).ToList();

            var existingActivityUsers = await _dbContext.ActivityUsers.Where(x => activityIds.Contains(x.ActivityId)).ToListAsync();
            _dbContext.ActivityUsers.RemoveRange(existingActivityUsers);
            await _dbContext.SaveChangesAsync();

            var updatedActivityUsers = repeatActivities.SelectMany(repeatActivity => userIds.Select(userId => new ActivityUser
            {
                ActivityId = repeatActivity.Id,
                UserId = userId
            })).ToList();

            _dbContext.ActivityUsers.AddRange(updatedActivityUsers);
            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Team counterpart of AssignRepeatActivitiesToUsers, adding one row for each combination
        /// of copy and team.
        /// </summary>
        private async Task AssignRepeatActivitiesToTeams(List<Guid> teamIds, List<Models.Activity> repeatActivities, DatabaseContext _dbContext)
        {
            var activityIds = repeatActivities.Select(a => a.Id).ToList();

            var existionProductUsers = await _dbContext.ActivityTeams.Where(x => activityIds.Contains(x.ActivityId)).ToListAsync();
            _dbContext.ActivityTeams.RemoveRange(existionProductUsers);
            await _dbContext.SaveChangesAsync();

            var updatedActivityUsers = repeatActivities.SelectMany(repeatActivity => teamIds.Select(teamId => new ActivityTeam
            {
                ActivityId = repeatActivity.Id,
                TeamId = teamId
            })).ToList();

            _dbContext.ActivityTeams.AddRange(updatedActivityUsers);
            await _dbContext.SaveChangesAsync();
        }

        /// <summary>
        /// Builds the recurring copies that follow the original, adds them to the context and saves
        /// them together at the end. Copies take most fields from the saved activity, including
        /// RepeatType and GroupId but not ActualOutcome, and are owned by authUserId. Example: a
        /// weekly repeat with due day D and repeat-until D+20 days gives copies at D+7 and D+14.
        /// D+21 is past the end, so the loop stops.
        /// </summary>
        private async Task<List<Models.Activity>> CreateRepeatActivities(ActivityRecordDto record, ActivityRecord request, Models.Activity latestActivity, Guid authUserId, string userTimezone, Guid groupId , DatabaseContext _dbContext)
        {
            List<Models.Activity> activities = new List<Models.Activity>();

            var dueDate = DateTime.Parse(record.ActivityDueDate!).Date;

            while (true)
            {
                // The first step runs before the check, so the original due date is never
                // duplicated. If that first step already passes the end date, the list is empty
                // and nothing new is saved.
                dueDate = GetNextOccurrenceDate(dueDate, latestActivity.RepeatType);

                // Parsed again on every iteration. Because only date parts are compared, a copy
                // falling on the end date itself is still included.
                var repeatUntil = DateTime.Parse(record.ActivityRepeatUntil).Date;

                if (dueDate.Date > repeatUntil)
                {
                    break;
                }

                var nextDueDate = dueDate;

                var newItem = new Models.Activity
                {
                    Date = nextDueDate,
                    StartTime = latestActivity.StartTime != null ? latestActivity.StartTime : null,
                    EndTime = latestActivity.EndTime != null ? latestActivity.EndTime : null,
                    Name = latestActivity.Name,
                    DealId = latestActivity.DealId,
                    Description = latestActivity.Description,
                    Priority = latestActivity.Priority,
                    ExpectedOutcome = latestActivity.ExpectedOutcome,
                    ActivityStatusId = latestActivity.ActivityStatusId,
                    ActivityTypeId = latestActivity.ActivityTypeId,
                    UserId = authUserId,
                    ReminderType = latestActivity.ReminderType,
                    ReminderTime = latestActivity.ReminderTime,
                    RepeatType = latestActivity.RepeatType,
                    RepeatUntil = latestActivity.RepeatUntil,
                    GroupId = groupId
                };

                activities.Add(newItem);
                _dbContext.Activities.Add(newItem);
            }
            await _dbContext.SaveChangesAsync();
            return activities;

        }

        /// <summary>
        /// Month and year steps use AddMonths and AddYears, which clamp to the last valid day. A
        /// due date on the 31st stepped monthly lands on the 30th, or the 28th/29th, and later
        /// steps keep that smaller day because each step starts from the previous result. A null or
        /// unlisted repeat type throws ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime GetNextOccurrenceDate(DateTime currentDate, ActivityRepeat? repeatType)
        {
            return repeatType switch
            {
                ActivityRepeat.Everyday => currentDate.AddDays(1),
                ActivityRepeat.EveryWeek => currentDate.AddDays(7),
                ActivityRepeat.EveryMonth => currentDate.AddMonths(1),
                ActivityRepeat.EveryYear => currentDate.AddYears(1),
                _ => throw new ArgumentOutOfRangeException(nameof(repeatType), repeatType, null)
            };
        }
    }
}
