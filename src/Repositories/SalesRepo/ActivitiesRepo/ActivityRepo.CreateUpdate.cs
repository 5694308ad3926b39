/*
 * Creates and updates activities, and provides two private filters that narrow an Activity query
 * by date window or by status. CreateActivity and UpdateActivity each open a database transaction
 * and then run their steps in a fixed order: write the main row, attach user or team assignments,
 * generate repeated copies up to RepeatUntil, add tasks, and finally write HTML log entries for
 * the activity and any linked contact, organization or deal. The helpers shown here save through
 * the shared _context inside that transaction. If any step throws, the catch rolls back everything
 * and returns a 500 response carrying the exception message.
 */
using syreren.Configurations;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Models;
using syreren.Repositories.GlobalModulesRepo.ListRepo;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Utils;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo: IActivitiesRepo
    {
        // Method to handle filtering
        private IQueryable<Activity> ApplyFilters(IQueryable<Activity> activitiesQuery, ActivityFilter? filterBy)
        {
            // A null filter means no date narrowing, so the query comes back exactly as passed in,
            // before any timezone or date values are read from the token.
            if (!filterBy.HasValue) return activitiesQuery;

            // Retrieve user's timezone
            var userTimezone = _jwtToken.ExtractTimezone();
            var dateFormat = _jwtToken.ExtractDateFormat(); //"dd/MM/yyyy"
            var timeFormat = _jwtToken.ExtractTimeFormat(); //"hh:mm"
            // Convert all activity dates to user's local timezone
            activitiesQuery.ToList().ForEach(x => x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, userTimezone));

            // The day boundaries are taken from the UTC clock and compared against each activity's
            // Date with its time part dropped, so every case below matches on whole calendar days.
            var today = DateTime.UtcNow.Date;
            // These are midnight values one day either side of today; equality with a.Date.Date
            // then selects exactly that single day.
            var yesterday = today.AddDays(-1).Date;
            var tomorrow = today.AddDays(1).Date;

            // Get the start and end of the current week (Sunday to Saturday)
            var startOfWeek = today.AddDays(-(int)today.DayOfWeek); // Start from Sunday
            // Worked example: if today is a Wednesday, DayOfWeek is 3, so startOfWeek is the
            // preceding Sunday at midnight and endOfWeek is the following Saturday at 23:59:59;
            // the inclusive range below therefore covers all seven days.
            var endOfWeek = startOfWeek.AddDays(7).AddSeconds(-1);  // End at Saturday 23:59:59

            // Each case adds one Where clause to the query. Overdue means dated before today and
            // either having no status or having a status whose StatusType is Active. Any enum
            // value not listed falls through and leaves the query unchanged.
            activitiesQuery = filterBy switch
            {
                ActivityFilter.Yesterday => activitiesQuery.Where(a => a.Date.Date == yesterday),
                ActivityFilter.Today => activitiesQuery.Where(a => a.Date.Date == today),
                ActivityFilter.Tomorrow => activitiesQuery.Where(a => a.Date.Date == tomorrow),
                ActivityFilter.CurrentWeek => activitiesQuery.Where(a => a.Date.Date >= startOfWeek && a.Date.Date <= endOfWeek),
                ActivityFilter.Overdue => activitiesQuery.Where(a => a.Date.Date < today && (a.ActivityStatus == null || a.ActivityStatus.StatusType == ActivityStatusType.Active)), // Overdue: past activities that are not closed
                _ => activitiesQuery
            };

            // The result is still a composable IQueryable, so callers can keep adding clauses or
            // paging before it runs.
            return activitiesQuery;
        }

        /// <summary>
        /// Guid.Empty is used as a sentinel for "no status" rather than as a real status Id.
        /// </summary>
        private IQueryable<Activity> ApplyStatusFilter(IQueryable<Activity> activitiesQuery, Guid statusId)
        {
            // Example: passing Guid.Empty returns only activities whose ActivityStatus is null,
            // while any other Guid returns only activities linked to that exact status.
            if (statusId == Guid.Empty)
            {
                // No status given: return activities without a status
                return activitiesQuery.Where(activity => activity.ActivityStatus == null);
            }
            else
            {
                // Filter by the provided ActivityStatusId
                return activitiesQuery.Where(activity => activity.ActivityStatus != null && activity.ActivityStatus.Id == statusId);
            }
        }

        /// <summary>
        /// Creates one activity from the request, plus its repeated copies when repeating is
        /// requested, assigns users or teams and tasks, and writes logs. All of this runs inside
        /// one transaction so that a partial create is never committed.
        /// </summary>
        public async Task<ResponseType> CreateActivity(CreateActivityDto request)
        {
            // The transaction is disposed when the method exits; every save made by the helpers
            // below joins it until CommitAsync.
            using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // Retrieve user's timezone
                var userTimezone = _jwtToken.ExtractTimezone();
                // The user Id and the timezone come from the caller's JWT claims, not from the
                // request body.
                var authUserId = _jwtToken.ExtractUserId();
                var extractPId = new ExtractParentId(_context);
                // parentId is the owner Id that gets stored on the new rows. When it differs from
                // the caller's own Id, the caller is treated as a sub-user.
                var parentId = await extractPId.GetParentIdAsync(authUserId);
                var groupId = Guid.NewGuid();

                // added auth user to shared data if not teams
                if (parentId != authUserId && request.TeamIds == null)
                {
                    // The with expression produces a copy of the record whose UserIds is
                    // guaranteed non-null, so the Add on the next line cannot fail on a null list.
                    request = request with { UserIds = request.UserIds ?? new List<string>() };
                    // This makes a sub-user who shares with individual users, or with nobody,
                    // always appear among the assigned users. When teams are given, this step is
                    // skipped entirely.
                    request.UserIds.Add(authUserId.ToString());
                }

                // create first activity
                var newActivity = await CreateNewActivity(request, userTimezone, parentId, groupId);

                //assign to user if added on shared to users
                if (request.UserIds != null && request.UserIds.Count > 0)
                {
                    // The assignment rows reference newActivity.Id, which is why CreateNewActivity
                    // saves the row before returning.
                    await AssignActivityToUsers(request.UserIds, newActivity.Id);
                }

                // Check if teams list exists and has teams
                if (request.TeamIds != null && request.TeamIds.Count > 0)
                {
                    // Users and teams are not exclusive here; both kinds of assignment are written
                    // if both lists are non-empty.
                    await AssignActivityToTeams(request.TeamIds, newActivity.Id);
                }

                // Repeat: Check for repeat
                if (request.IsRepeat == true && request.RepeatUntil.HasValue)
                {
                    // Handle repeat activities
                    var repeatActivities = await CreateRepeatActivities(request, newActivity, parentId, userTimezone, groupId);

                    //assign to user if added on shared to users
                    if (request.UserIds != null && request.UserIds.Count > 0)
                    {
                        // Each repeated copy gets the same user assignments as the first activity.
                        await AssignRepeatActivitiesToUsers(request.UserIds, repeatActivities);
                    }

                    // Check if teams list exists and has teams
                    if (request.TeamIds != null && request.TeamIds.Count > 0)
                    {
                        // Each repeated copy also gets the same team assignments as the first
                        // activity.
                        await AssignRepeatActivitiesToTeams(request.TeamIds, repeatActivities);
                    }
                }

                // Tasks are attached only to the first activity, not to its repeated copies.
                if (request.Tasks != null && request.Tasks.Count > 0)
                {
                    await AddActivityTasks(request.Tasks, newActivity.Id);
                }

                // Create activityLogs
                await _activityLogsRepo.CreateActivityLog(authUserId, newActivity.Id, $"<div><div>Created new activity</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(newActivity.Name)}</div></div>");

                // A contact log is written only when the request named a contact and the saved
                // activity actually carries a ContactId. The activity name is HTML-encoded before
                // it is embedded in the log markup.
                if (request.contactId != null && newActivity.ContactId != null)
                {
                    await _contactRepo.CreatContactLog(authUserId, newActivity.ContactId.Value, $"<div><div>Created new contact</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(newActivity.Name)}</div></div>");
                }

                // The organization log follows the same double check: the request must name an
                // organization and the saved activity must carry an OrganizationId.
                if (request.organizationId != null && newActivity.OrganizationId != null)
                {
                    await _organizationRepo.CreatOrganizationtLog(authUserId, newActivity.OrganizationId.Value, $"<div><div>Created new organization</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(newActivity.Name)}</div></div>");
                }

                // The deal log likewise requires both the request's dealId and the stored DealId.
                if (request.dealId != null && newActivity.DealId != null)
                {
                    await _dealLogRepo.CreatDealLog(authUserId, newActivity.DealId.Value, $"<div><div>Created new deal</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(newActivity.Name)}</div></div>");
                }

                // Commit happens only after every save and log has succeeded; reaching this line
                // is what makes the activity visible outside the transaction.
                await transaction.CommitAsync();
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Activity Created Successfully"
                };
            }
            catch (Exception ex)
            {
                // Any exception raised anywhere above, including FormatException from Guid.Parse
                // or DateTime.Parse inside the helpers, lands here and undoes all saves made so
                // far.
                await transaction.RollbackAsync();
                // The message prefers the inner exception, which usually holds the database error
                // wrapped by EF Core.
                return new ResponseType
                {
                    StatusCode = StatusCodes.Status500InternalServerError,
                    Message = ex?.InnerException?.Message ?? ex?.Message
                };
            }
        }

        /// <summary>
        /// The Guid parameter named authUserId receives parentId from CreateActivity, so UserId on
        /// the new row holds the parent account's Id.
        /// </summary>
        private async Task<Activity> CreateNewActivity(CreateActivityDto request, string userTimezone, Guid authUserId, Guid groupId)
        {
            // Optional Id strings map to null when absent, and are otherwise parsed, so a
            // malformed Id throws a FormatException. activityTypeId has no null check and must
            // always be present. Reminder and repeat fields are filled only when their flag is
            // exactly true; a null or false flag stores null.
            var newActivity = new Activity
            {
                Name = request.name,
                GroupId = groupId,
                Date = _timezoneHelper.ConvertToUtc(request.date.Date, userTimezone), // Keep only the date part
                DealId = request.dealId == null ? null : Guid.Parse(request.dealId),
                ContactId = request.contactId == null ? null : Guid.Parse(request.contactId),
                OrganizationId = request.organizationId == null ? null : Guid.Parse(request.organizationId),
                Description = request.description,
                Priority = request.priority,
                ExpectedOutcome = request.expectedOutcome,
                ActualOutcome = request.actualOutcome,
                ActivityStatusId = request.activityStatusId == null ? null : Guid.Parse(request.activityStatusId),
                ActivityTypeId = Guid.Parse(request.activityTypeId),
                UserId = authUserId,
                RepeatType = request.IsRepeat == true ? request.RepeatType : null,
                RepeatUntil = request.IsRepeat == true && request.RepeatUntil.HasValue ? _timezoneHelper.ConvertToUtc(request.RepeatUntil.Value.Date, userTimezone) : null,
                ReminderType = request.IsReminder == true ? request.reminderType : null,
                ReminderTime = request.IsReminder == true ? TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(request.ReminderTime), userTimezone)) : null,
            };

            // Set start and end times if needed
            if (request.setTimeAndDuration)
            {
                // Start and end times are parsed from strings, converted from the user's timezone,
                // and stored as UTC time-of-day only. When setTimeAndDuration is false, both stay
                // unset.
                newActivity.StartTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(request.startTime), userTimezone));
                newActivity.EndTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(request.endTime), userTimezone));
            }

            //set contact and organization 
            if (request.contactId != null) // if deal exist with deal then organization and contact exists
            {
                newActivity.ContactId = Guid.Parse(request.contactId);
            }

            if (request.organizationId != null) // if deal exist with deal then organization and contact exists
            {
                newActivity.OrganizationId = Guid.Parse(request.organizationId);
            }

            // Add only tracks the entity; nothing reaches the database until SaveChangesAsync on
            // the next step.
            _context.Activities.Add(newActivity);

            // Saving here, inside the caller's transaction, persists the row before any assignment
            // or log rows that point at its Id are created.
            await _context.SaveChangesAsync();

            return newActivity;
        }

        /// <summary>
        /// Builds every later occurrence of a repeating activity as a copy of the first one,
        /// sharing its groupId, and saves them all in a single SaveChangesAsync call.
        /// </summary>
        private async Task<List<Activity>> CreateRepeatActivities(CreateActivityDto request, Activity latestActivity, Guid authUserId, string userTimezone, Guid groupId)
        {
            // Dates in the loop stay in the user's local calendar. Only the stored Date of each
            // copy is converted to UTC.
            var activities = new List<Activity>();
            // The loop starts from the first activity's own local date. Because the next
            // occurrence is computed before anything is created, that original date never gets a
            // duplicate.
            var currentDate = request.date.Date;

            // Loop from the current activity date to the repeat until date
            while (true)
            {
                // Calculate the next occurrence based on the repeat type
                currentDate = GetNextOccurrenceDate(currentDate, latestActivity.RepeatType);

                // RepeatUntil is compared as a local calendar date, and the bound is inclusive.
                // Example: if the first date is the 1st and RepeatUntil is the 1st, the first
                // computed occurrence already lies past the limit and the list stays empty. The
                // loop ends only if GetNextOccurrenceDate keeps moving the date forward.
                if (currentDate.Date > request.RepeatUntil!.Value.Date)
                    break; // Stop if the next occurrence is after the RepeatUntil date

                // Create a new activity instance for the repeated occurrence
                var repeatActivity = new Activity
                {
                    Date = _timezoneHelper.ConvertToUtc(currentDate, userTimezone), // Set to the current occurrence date
                    StartTime = latestActivity.StartTime ?? null, // Optional start time
                    EndTime = latestActivity.EndTime ?? null, // Optional end time
                    GroupId = groupId,
                    Name = latestActivity.Name, // Use the name from the original activity
                    DealId = latestActivity.DealId, // Copy DealId
                    ContactId = latestActivity.ContactId, // Copy ContactId
                    OrganizationId = latestActivity.OrganizationId, // Copy OrganizationId
                    Description = latestActivity.Description, // Copy Description
                    Priority = latestActivity.Priority, // Copy Priority
                    ExpectedOutcome = latestActivity.ExpectedOutcome, // Copy ExpectedOutcome
                    ActualOutcome = latestActivity.ActualOutcome, // Copy ActualOutcome
                    ActivityStatusId = latestActivity.ActivityStatusId, // Copy ActivityStatusId
                    ActivityTypeId = latestActivity.ActivityTypeId, // Copy ActivityTypeId
                    UserId = authUserId, // Set the authenticated user's ID
                    ReminderType = latestActivity.ReminderType, // Copy ReminderType
                    ReminderTime = latestActivity.ReminderTime, // Copy ReminderTime
                    RepeatType = latestActivity.RepeatType, // Copy RepeatType
                    RepeatUntil = latestActivity.RepeatUntil // Copy RepeatUntil
                };

                // Each copy is both returned, so the caller can assign users or teams to it, and
                // tracked by the context.
                activities.Add(repeatActivity);
                // No save happens inside the loop; all copies are inserted together below.
                _context.Activities.Add(repeatActivity);
            }

            // A single save writes every occurrence, and this also gives them the Ids that the
            // later assignment calls rely on.
            await _context.SaveChangesAsync();

            // The list is empty when no occurrence falls on or before RepeatUntil.
            return activities;
        }

        /// <summary>
        /// Updates an existing activity by Id inside a transaction, then reconciles its
        /// assignments, regenerates repeated copies, adds tasks and writes logs, following the same
        /// order as CreateActivity.
        /// </summary>
        public async Task<ResponseType> UpdateActivity(ActivityUpdateDto activityUpdate, Guid Id)
        {
            // A single response object is filled on each exit path: not found, success, or
            // failure.
            var response = new ResponseType();

            using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // Retrieve user's timezone and authUserId
                var userTimezone = _jwtToken.ExtractTimezone();
                var authUserId = _jwtToken.ExtractUserId();
                var extractPId = new ExtractParentId(_context);
                // parentId is used both as the owner of regenerated copies and when removing the
                // old copies from the group.
                var parentId = await extractPId.GetParentIdAsync(authUserId);

                var authUser = await _context.Users.FindAsync(authUserId);

                // The current user and team assignments are loaded with the activity so that the
                // removal helpers can work from them.
                var activity = await _context.Activities
                    .Include(e => e.ActivityUsers)
                        .ThenInclude(e => e.User)
                    .Include(e => e.ActivityTeams)
                        .ThenInclude(e => e.Team)
                    .FirstOrDefaultAsync(o => o.Id == Id);

                // An unknown Id returns 404 before any field is changed.
                if (activity == null)
                {
                    response.StatusCode = StatusCodes.Status404NotFound;
                    response.Message = "Activity not found";
                    // This return skips CommitAsync, and nothing has been written yet at this
                    // point.
                    return response;
                }

                // Fields are saved first, so any repeated copies created below are built from the
                // already-updated values. The returned object is the same tracked entity as
                // activity.
                var updateActivity = await UpdateActivityFields(activityUpdate, activity, userTimezone);

                // A non-empty team list makes teams the assignment mode: the existing user
                // assignments are cleared before the teams are assigned.
                if (activityUpdate.TeamIds != null && activityUpdate.TeamIds.Count > 0)
                {
                    // user activities
                    await RemoveAssignedActivityUsers(activity, Id);

                    await AssignActivityToTeams(activityUpdate.TeamIds, Id);
                }
                // A non-empty user list does the reverse, clearing team assignments and assigning
                // users. An empty or null list leaves the current assignments of that kind
                // untouched.
                if (activityUpdate.UserIds != null && activityUpdate.UserIds.Count > 0)
                {
                    // team activities
                    await RemoveAssignedActivityTeams(activity, Id);

                    await AssignActivityToUsers(activityUpdate.UserIds, Id);
                }

                // Check for repeat
                if (activityUpdate.IsRepeat == true && activityUpdate.RepeatUntil.HasValue)
                {
                    // Remove previously generated repeat activities from any previously created repeat activites
                    if (activity.GroupId.HasValue)
                    {
                        // Older copies in the same group are removed first, so that regenerating
                        // the occurrences below does not leave duplicates. The edited activity's
                        // Id and new date are passed along to the removal helper.
                        await RemoveOverlappingRepeatActivities(activity.GroupId.Value, parentId, Id, activityUpdate.date);
                    }

                    // New copies reuse the activity's existing GroupId, so they join the same
                    // group that was just cleaned.
                    var repeatActivities = await UpdateRepeatActivities(activityUpdate, activity, parentId, userTimezone);

                    // Check if teams list exists and has teams
                    if (activityUpdate.TeamIds != null && activityUpdate.TeamIds.Count > 0)
                    {
                        // user activities
                        await RemoveRepeatActivitiesUsers(repeatActivities);

                        // Any user assignments on the new copies are cleared before the teams are
                        // applied to them.
                        await AssignRepeatActivitiesToTeams(activityUpdate.TeamIds, repeatActivities);
                    }
                    if (activityUpdate.UserIds != null && activityUpdate.UserIds.Count > 0)
                    {
                        // team user activities
                        await RemoveRepeatActivitiesTeams(repeatActivities);

                        // Any team assignments on the new copies are cleared before the users are
                        // applied to them.
                        await AssignRepeatActivitiesToUsers(activityUpdate.UserIds, repeatActivities);
                    }
                }

                // Tasks are added to the edited activity only. Whether existing tasks are kept
                // depends on AddActivityTasks.
                if (activityUpdate.Tasks != null && activityUpdate.Tasks.Count > 0)
                {
                    await AddActivityTasks(activityUpdate.Tasks, Id);
                }

                // Create activityLogs
                await _activityLogsRepo.CreateActivityLog(authUserId, activity.Id, $"<div><div>Activity updated</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(activity.Name)}</div></div>");

                // Unlike create, the related-record logs are driven only by the stored Ids after
                // the update. ContactId and OrganizationId are not changed by
                // UpdateActivityFields, so they reflect their existing values.
                if (updateActivity.ContactId != null)
                {
                    await _contactRepo.CreatContactLog(authUserId, updateActivity.ContactId.Value, $"<div><div>Contact updated</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(activity.Name)}</div></div>");
                }
                if (updateActivity.OrganizationId != null)
                {
                    await _organizationRepo.CreatOrganizationtLog(authUserId, updateActivity.OrganizationId.Value, $"<div><div>Organization updated</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(activity.Name)}</div></div>");
                }

                // DealId is the only link that UpdateActivityFields overwrites; a null deal in the
                // request clears it, and then no deal log is written.
                if (updateActivity.DealId != null)
                {
                    await _dealLogRepo.CreatDealLog(authUserId, updateActivity.DealId.Value, $"<div><div>Deal updated</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(activity.Name)}</div></div>");
                }

                // Save changes and commit transaction
                await transaction.CommitAsync();

                // The response is filled only after a successful commit.
                response.StatusCode = StatusCodes.Status200OK;
                response.Message = "Activity updated successfully.";
                return response;
            }
            catch (Exception ex)
            {
                // Rollback also undoes the field update, the assignment changes and the
                // regenerated copies, because all of them were saved inside this transaction.
                await transaction.RollbackAsync();

                response.StatusCode = StatusCodes.Status500InternalServerError;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// Copies the DTO onto the tracked entity and saves it. Fields that are not set here, such
        /// as ContactId, OrganizationId and GroupId, keep their stored values.
        /// </summary>
        private async Task<Activity> UpdateActivityFields(ActivityUpdateDto activityUpdate, Activity activity, string userTimezone)
        {
            // Update activity fields
            activity.Name = activityUpdate.name;
            // UpdatedAt uses the server's UTC clock, not the user's timezone.
            activity.UpdatedAt = DateTime.UtcNow;
            activity.Description = activityUpdate.description;
            activity.Priority = activityUpdate.priority;
            activity.ExpectedOutcome = activityUpdate.expectedOutcome;
            activity.ActualOutcome = activityUpdate.actualOutcome;
            // Both an empty string and the all-zero Guid string clear the status, so the activity
            // becomes status-less; this is the same state ApplyStatusFilter matches with
            // Guid.Empty.
            activity.ActivityStatusId = !string.IsNullOrEmpty(activityUpdate.activityStatusId) && activityUpdate.activityStatusId != Guid.Empty.ToString() ? Guid.Parse(activityUpdate.activityStatusId) : null;
            // activityTypeId is parsed without a null check and must always be present in the
            // request.
            activity.ActivityTypeId = Guid.Parse(activityUpdate.activityTypeId);
            activity.DealId = activityUpdate.DealId == null ? null : Guid.Parse(activityUpdate.DealId);
            // Turning off IsRepeat clears RepeatType and RepeatUntil on this row, but existing
            // copies are removed only in the repeat branch of UpdateActivity.
            activity.RepeatType = activityUpdate.IsRepeat == true ? activityUpdate.RepeatType : null;
            activity.RepeatUntil = activityUpdate.IsRepeat == true && activityUpdate.RepeatUntil.HasValue ? _timezoneHelper.ConvertToUtc(activityUpdate.RepeatUntil.Value.Date, userTimezone) : null;
            activity.ReminderType = activityUpdate.IsReminder == true ? activityUpdate.reminderType : null;
            // With a reminder enabled, ReminderTime must be a string that DateTime.Parse accepts;
            // otherwise the exception rolls back the whole update.
            activity.ReminderTime = activityUpdate.IsReminder == true ? TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(activityUpdate.ReminderTime), userTimezone)) : null;
            // The date is reduced to local midnight before conversion, so any time part sent in
            // the request is ignored here.
            activity.Date = _timezoneHelper.ConvertToUtc(activityUpdate.date.Date, userTimezone); // Keep only the date part

            // When setTimeAndDuration is false, the previously stored start and end times are kept
            // rather than cleared.
            if (activityUpdate.setTimeAndDuration)
            {
                activity.StartTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(activityUpdate.startTime), userTimezone));
                activity.EndTime = TimeOnly.FromDateTime(_timezoneHelper.ConvertToUtc(DateTime.Parse(activityUpdate.endTime), userTimezone));
            }

            // Save back to the database
            _context.Activities.Update(activity);

            // This save runs inside UpdateActivity's transaction and is undone if any later step
            // throws.
            await _context.SaveChangesAsync();

            // Returning the same instance lets the caller read the updated DealId and related Ids
            // for the logs.
            return activity;
        }

        /// <summary>
        /// Same generation loop as CreateRepeatActivities, but the copies take GroupId from the
        /// edited activity instead of from a new Guid. authUserId here receives parentId from
        /// UpdateActivity.
        /// </summary>
        private async Task<List<Activity>> UpdateRepeatActivities(ActivityUpdateDto request, Activity originalActivity, Guid authUserId, string userTimezone)
        {
            var activities = new List<Activity>();
            // Generation starts from the newly requested date, not from the activity's old date.
            var currentDate = request.date.Date;

            // Loop from the current activity date to the repeat until date
            while (true)
            {
                // Calculate the next occurrence based on the repeat type
                currentDate = GetNextOccurrenceDate(currentDate, originalActivity.RepeatType);

                // The bound is inclusive and uses the request's local RepeatUntil date. As in
                // create, the loop relies on GetNextOccurrenceDate always advancing the date.
                if (currentDate.Date > request.RepeatUntil!.Value.Date)
                    break; // Stop if the next occurrence is after the RepeatUntil date

                // Create a new activity instance for the repeated occurrence
                var repeatActivity = new Activity
                {
                    Date = _timezoneHelper.ConvertToUtc(currentDate, userTimezone), // Set to the current occurrence date
                    StartTime = originalActivity.StartTime ?? null, // Optional start time
                    EndTime = originalActivity.EndTime ?? null, // Optional end time
                    GroupId = originalActivity.GroupId,
                    Name = originalActivity.Name, // Use the name from the original activity
                    DealId = originalActivity.DealId ?? null, // Copy DealId
                    ContactId = originalActivity.ContactId, // Copy ContactId
                    OrganizationId = originalActivity.OrganizationId, // Copy OrganizationId
                    Description = originalActivity.Description, // Copy Description
                    Priority = originalActivity.Priority, // Copy Priority
                    ExpectedOutcome = originalActivity.ExpectedOutcome, // Copy ExpectedOutcome
                    ActualOutcome = originalActivity.ActualOutcome, // Copy ActualOutcome
                    ActivityStatusId = originalActivity.ActivityStatusId, // Copy ActivityStatusId
                    ActivityTypeId = originalActivity.ActivityTypeId, // Copy ActivityTypeId
                    UserId = authUserId, // Set the authenticated user's ID
                    ReminderType = originalActivity.ReminderType, // Copy ReminderType
                    ReminderTime = originalActivity.ReminderTime, // Copy ReminderTime
                    RepeatType = originalActivity.RepeatType, // Copy RepeatType
                    RepeatUntil = originalActivity.RepeatUntil // Copy RepeatUntil
                };

                // The copies are returned so that UpdateActivity can reset their user or team
                // assignments.
                activities.Add(repeatActivity);
                _context.Activities.Add(repeatActivity);
            }

            // All new occurrences are inserted in one save within the caller's transaction.
            await _context.SaveChangesAsync();

            // The list is empty when the next occurrence already falls after RepeatUntil.
            return activities;
        }

    }
}
