/*
 * Deletes activities and activity statuses through the class's dbContext, reporting the outcome as
 * a ResponseType status code and message rather than throwing. DeleteActivity loads an activity
 * with its child collections, removes the notes, attachments, users, logs and tasks tied to it,
 * and then removes the activity itself. DeleteActivityStatus first moves the activities that use a
 * status onto another status id, or onto none, and then deletes the status. Both methods turn any
 * exception into a 500 response.
 */
using syreren.Configurations;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    
    public partial class ActivityRepo : IActivitiesRepo
    {
        /// <summary>
        /// Returns 404 when no activity has the given id, 200 after deletion, and 500 on any
        /// exception.
        /// </summary>
        public async Task<ResponseType> DeleteActivity(Guid Id)
        {
            try
            {
                // The Include calls load the child collections so the null checks below can decide
                // which dependent tables to clear.
                var activity = await dbContext.Activities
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
                // Only a null navigation skips a block; an empty collection still runs the query,
                // which then finds no rows to remove.
                if(activity.Notes != null)
                {
                    var notes = await dbContext.Notes.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    dbContext.Notes.RemoveRange(notes);
                    // Each dependent table is saved on its own, so if a later step fails, the rows
                    // already removed stay deleted.
                    await dbContext.SaveChangesAsync();
                }
                if (activity.Attachments != null)
                {
                    var attachments = await dbContext.Attachments.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    dbContext.Attachments.RemoveRange(attachments);
                    await dbContext.SaveChangesAsync();
                }
                if (activity.ActivityUsers != null)
                {
                    var users = await dbContext.ActivityUsers.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    dbContext.ActivityUsers.RemoveRange(users);
                    await dbContext.SaveChangesAsync();
                }
                if (activity.ActivityLogs != null)
                {
                    var logs = await dbContext.ActivityLogs.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    dbContext.ActivityLogs.RemoveRange(logs);
                    await dbContext.SaveChangesAsync();
                }
                if (activity.ActivityTasks != null)
                {
                    var tasks = await dbContext.ActivityTasks.Where(a => a.ActivityId == activity.Id).ToListAsync();
                    dbContext.ActivityTasks.RemoveRange(tasks);
                    await dbContext.SaveChangesAsync();
                }
                // The activity is removed last, after all rows that reference it by ActivityId are
                // gone.
                dbContext.Activities.Remove(activity);
                await dbContext.SaveChangesAsync();
                return new ResponseType()
                {
                    StatusCode = 200,
                    Message = "Activity deleted successfully"
                };
            }
            catch(Exception e)
            {
                // The inner exception's message is preferred because database errors usually
                // arrive wrapped in an outer exception.
                return new ResponseType()
                {
                    StatusCode = 500,
                    Message = e.InnerException?.Message ?? e.Message
                };
            }
        }
        /// <summary>
        /// Id selects the status to delete; statusId is the status its activities move to, and null
        /// leaves them with no status.
        /// </summary>
        public async Task<ResponseType> DeleteActivityStatus(Guid Id, Guid? statusId)
        {
            try
            {
                var activityStatus = await dbContext.ActivityStatuses.Include(a => a.Activities).Where(a => a.Id == Id).FirstOrDefaultAsync();

                // Unlike DeleteActivity, a missing record here still returns 200.
                if(activityStatus == null)
                {
                    return new ResponseType()
                    {
                        StatusCode = 200,
                        Message = "No Activity Status found"
                    };
                }
                if (activityStatus.Activities.Any())
                {
                    foreach(var activity in activityStatus.Activities)
                    {
                        // For example, if statusId is null, every activity that had this status
                        // ends up with a null ActivityStatusId.
                        activity.ActivityStatusId = statusId;
                    }
                    dbContext.Activities.UpdateRange(activityStatus.Activities);
                    // The reassignment is saved before the status is removed, so no activity still
                    // points at the deleted status.
                    await dbContext.SaveChangesAsync();
                }
                dbContext.ActivityStatuses.Remove(activityStatus);
                await dbContext.SaveChangesAsync();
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
