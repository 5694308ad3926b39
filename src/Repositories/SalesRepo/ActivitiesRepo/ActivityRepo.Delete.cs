using syreren.Configurations;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    
    public partial class ActivityRepo : IActivitiesRepo
    {
        /// <summary>
        /// Deletes the activity and its notes, attachments, assigned users, logs and tasks. Returns
        /// 404 if no activity has this Id, 200 on success, and 500 carrying the error message on
        /// any exception.
        /// </summary>
        public async Task<ResponseType> DeleteActivity(Guid Id)
        {
            try
            {
                var activity = await ehp.Activities
                    .Include(x => x.Attachments)
                    .Include(x => x.Notes)
                    .Include(x => x.ActivityUsers)
                    .Include(x => x.ActivityLogs)
                    .Include(x => x.ActivityTasks)
                    .Where(a => a.Id == Id).FirstOrDefaultAsync();

                if(activity == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 404,
                        Message = "No activity found"
                    };
                }
                // Each child set is removed and saved before the activity itself, so rows that
                // reference the activity are gone by the time it is deleted. A failure partway
                // leaves the earlier sets already deleted.
                if(activity.Notes != null)
                {
                    // The rows are queried again by ActivityId instead of taken from the included
                    // collection, so every matching row is removed.
                    var notes = await ehp.Notes.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    ehp.Notes.RemoveRange(notes);
                    await ehp.SaveChangesAsync();
                }
                if (activity.Attachments != null)
                {
                    var attachments = await ehp.Attachments.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    ehp.Attachments.RemoveRange(attachments);
                    await ehp.SaveChangesAsync();
                }
                if (activity.ActivityUsers != null)
                {
                    var users = await ehp.ActivityUsers.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    ehp.ActivityUsers.RemoveRange(users);
                    await ehp.SaveChangesAsync();
                }
                if (activity.ActivityLogs != null)
                {
                    var logs = await ehp.ActivityLogs.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    ehp.ActivityLogs.RemoveRange(logs);
                    await ehp.SaveChangesAsync();
                }
                if (activity.ActivityTasks != null)
                {
                    var tasks = await ehp.ActivityTasks.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    ehp.ActivityTasks.RemoveRange(tasks);
                    await ehp.SaveChangesAsync();
                }
                ehp.Activities.Remove(activity);
                await ehp.SaveChangesAsync();
                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Activity deleted successfully"
                };
            }
            catch(Exception e)
            {
                // The inner exception's message is preferred, because it usually holds the
                // database error.
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = e.InnerException?.Message ?? e.Message
                };
            }
        }
        public async Task<ResponseType> DeleteActivityStatus(Guid Id, Guid? statusId)
        {
            try
            {
                var activityStatus = await ehp.ActivityStatuses.Include(a => a.Activities).Where(a => a.Id == Id).FirstOrDefaultAsync();

                if(activityStatus == null)
                {
                    // A missing status still returns 200, unlike DeleteActivity, which returns 404
                    // for a missing activity.
                    return new ResponseType()
                    {
                        StatusCode = 200,
                        Message = "No Activity Status found"
                    };
                }
                // Moves every activity to statusId before the status is deleted. A null statusId
                // leaves those activities with no status.
                if (activityStatus.Activities.Any())
                {
                    foreach(var activity in activityStatus.Activities)
                    {
                        activity.ActivityStatusId = statusId;
                    }
                    ehp.Activities.UpdateRange(activityStatus.Activities);
                    await ehp.SaveChangesAsync();
                }
                // This runs only after the reassignment above has been saved, so no activity still
                // points at this status when it is removed.
                ehp.ActivityStatuses.Remove(activityStatus);
                await ehp.SaveChangesAsync();
                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Activity Status deleted successfully"
                };
            }
            catch(Exception e)
            {
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = e.InnerException?.Message ?? e.Message
                };
            }
        }
    }
}
