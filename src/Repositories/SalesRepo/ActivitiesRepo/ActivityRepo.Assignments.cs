/*
 * Maintains an activity's child rows (checklist tasks, user links and team links) and builds the
 * pipeline-and-deals dropdown for the calling user. Most helpers replace rows rather than merge
 * them: they load the existing rows for the activity, remove them and save, then add the new set
 * and save again, so after a call the stored set is exactly the one passed in. The repeat variants
 * do the same across a list of activity occurrences. GetPipelineDealsDDL resolves the caller from
 * the token, picks a fetch path and wraps the result in a ResponseType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using syreren.Configurations;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo;

public partial class ActivityRepo : IActivitiesRepo
{
    /// <summary>
    /// Deletes every activity in the group owned by parentId except activityId itself. Task rows of
    /// those activities are removed and saved first, so no task still refers to an activity when
    /// the activities are deleted.
    /// </summary>
    private async Task RemoveOverlappingRepeatActivities(Guid groupId, Guid parentId, Guid activityId, DateTime startDate)
{
    var overlappingActivities = await dbContext.Activities
        .Where(a => a.GroupId == groupId && a.Id != activityId && a.UserId == parentId)
        .ToListAsync();

    if (overlappingActivities.Any())
    {
        var activityIds = overlappingActivities.Select(a => a.Id).ToList();
        // ActivityId is nullable here, so tasks not tied to any activity are skipped, and Contains
        // over the id list becomes an IN filter in the query.
        var activityTasks = await dbContext.ActivityTasks.Where(a => a.ActivityId != null && activityIds.Contains(a.ActivityId.Value)).ToListAsync();
        dbContext.ActivityTasks.RemoveRange(activityTasks);
        await dbContext.SaveChangesAsync();
        dbContext.Activities.RemoveRange(overlappingActivities);
        await dbContext.SaveChangesAsync();
    }
}

    /// <summary>
    /// Steps a date by the repeat interval; AddMonths clamps to the month's last day, so Jan 31
    /// with EveryMonth gives Feb 28 (or 29). A null or unlisted repeat value throws.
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

    /// <summary>
    /// Replaces the activity's whole checklist with the given tasks, so an empty list leaves the
    /// activity with no tasks. Old rows are deleted and saved before the new ones are inserted.
    /// </summary>
    private async Task AddActivityTasks(List<CreateActivityTaskDto> tasks, Guid activityId)
    {
        var tasksFromDb = await dbContext.ActivityTasks.Where(x => x.ActivityId == activityId).ToListAsync();
        dbContext.ActivityTasks.RemoveRange(tasksFromDb);
        await dbContext.SaveChangesAsync();

        var newTasks = new List<ActivityTask>();

        foreach (var task in tasks)
        {
            var newTask = new ActivityTask
            {
                Name = task.Name,
                IsChecked = task.IsChecked,
                ActivityId = activityId
            };
            newTasks.Add(newTask);
        }
        dbContext.ActivityTasks.AddRange(newTasks);
        await dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Replace semantics: the activity ends up linked to exactly these users. Guid.Parse throws
    /// FormatException on a malformed id, and that happens after the old links were already deleted
    /// and saved.
    /// </summary>
    private async Task AssignActivityToUsers(List<string> userIds, Guid activityId)
    {
        var existingActivityUsers = await dbContext.ActivityUsers.Where(x => x.ActivityId == activityId).ToListAsync();
        dbContext.ActivityUsers.RemoveRange(existingActivityUsers);
        await dbContext.SaveChangesAsync();
        var activityUsers = userIds.Select(userId => new ActivityUser
        {
            ActivityId = activityId,
            UserId = Guid.Parse(userId)
        }).ToList();

        dbContext.ActivityUsers.AddRange(activityUsers);
        await dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Team counterpart of AssignActivityToUsers, with the same delete-then-insert order and the
    /// same Guid.Parse behaviour.
    /// </summary>
    private async Task AssignActivityToTeams(List<string> teamIds, Guid activityId)
    {
        var existingActivityTeams = await dbContext.ActivityTeams.Where(x => x.ActivityId == activityId).ToListAsync();
           dbContext.ActivityTeams.RemoveRange(existingActivityTeams);
           await dbContext.SaveChangesAsync();
        var activityTeams = teamIds.Select(teamId => new ActivityTeam
        {
            ActivityId = activityId,
            TeamId = Guid.Parse(teamId)
        }).ToList();

        dbContext.ActivityTeams.AddRange(activityTeams);
        await dbContext.SaveChangesAsync();
    }
    
    
    /// <summary>
    /// Works only from the ActivityUsers collection already loaded on the entity, not from a fresh
    /// query; a null collection means nothing is removed and no save happens.
    /// </summary>
    private async Task RemoveAssignedActivityUsers(Activity activity, Guid activityId)
    {
        if (activity.ActivityUsers != null)
        {
            var activityUserToRemove = activity.ActivityUsers.Where(x => x.ActivityId == activityId).ToList();
            dbContext.ActivityUsers.RemoveRange(activityUserToRemove);
            await dbContext.SaveChangesAsync();
        }
    }
    /// <summary>
    /// Same as RemoveAssignedActivityUsers but over the entity's loaded ActivityTeams collection.
    /// </summary>
    private async Task RemoveAssignedActivityTeams(Activity activity, Guid activityId)
    {
        if (activity.ActivityTeams != null)
        {
            var activityTeamToRemove = activity.ActivityTeams.Where(x => x.ActivityId == activityId).ToList();
            dbContext.ActivityTeams.RemoveRange(activityTeamToRemove);
            await dbContext.SaveChangesAsync();
        }
    }
    
    /// <summary>
    /// Clears the links of all given occurrences, then links every occurrence to every user id: 3
    /// occurrences and 2 users give 6 rows.
    /// </summary>
    private async Task AssignRepeatActivitiesToUsers(List<string> userIds, List<Activity> repeatActivities)
    {
        var activityIds = repeatActivities.Select(a => a.Id).ToList();
        var existingActivityUsers = await dbContext.ActivityUsers
            .Where(x => activityIds.Contains(x.ActivityId)).ToListAsync();
        dbContext.ActivityUsers.RemoveRange(existingActivityUsers);
        await dbContext.SaveChangesAsync();
        var activityUsers = repeatActivities.SelectMany(repeatActivity => 
            userIds.Select(userId => new ActivityUser
            {
                ActivityId = repeatActivity.Id,
                UserId = Guid.Parse(userId)
            })).ToList();

        dbContext.ActivityUsers.AddRange(activityUsers);
        await dbContext.SaveChangesAsync();
    }
    /// <summary>
    /// Team counterpart of AssignRepeatActivitiesToUsers, building one link per occurrence and team
    /// id pair.
    /// </summary>
    private async Task AssignRepeatActivitiesToTeams(List<string> teamIds, List<Activity> repeatActivities)
    {
        var activityIds = repeatActivities.Select(a => a.Id).ToList();
        var existingActivityTeam = await dbContext.ActivityTeams
            .Where(x => activityIds.Contains(x.ActivityId)).ToListAsync();
        dbContext.ActivityTeams.RemoveRange(existingActivityTeam);
        await dbContext.SaveChangesAsync();
        var activityTeams =  repeatActivities.SelectMany(repeatActivity=>
            teamIds.Select(teamId => new ActivityTeam
            {
                ActivityId = repeatActivity.Id,
                TeamId = Guid.Parse(teamId)
            })).ToList();

        dbContext.ActivityTeams.AddRange(activityTeams);
        await dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Removes all user links of the given occurrences without adding any, querying the database
    /// rather than the loaded collections.
    /// </summary>
    private async Task RemoveRepeatActivitiesUsers(List<Activity> repeatActivities)
    {
        var repeatActivityIds = repeatActivities.Select(a => a.Id).ToList();
        var repeatActivityUsers = await dbContext.ActivityUsers
            .Where(au => repeatActivityIds.Contains(au.ActivityId)).ToListAsync();
        dbContext.ActivityUsers.RemoveRange(repeatActivityUsers);
        await dbContext.SaveChangesAsync();
    }
    
    /// <summary>
    /// Removes all team links of the given occurrences without adding any.
    /// </summary>
    private async Task RemoveRepeatActivitiesTeams(List<Activity> repeatActivities)
    {
        var repeatActivityIds = repeatActivities.Select(a => a.Id).ToList();
        var repeatActivityTeams = await dbContext.ActivityTeams
            .Where(au => repeatActivityIds.Contains(au.ActivityId)).ToListAsync();
        dbContext.ActivityTeams.RemoveRange(repeatActivityTeams);
        await dbContext.SaveChangesAsync();
    }
    
    public async Task<ResponseType> GetPipelineDealsDDL()
    {
        try
        {
            // The caller counts as a parent user when the id resolved as its parent equals its own
            // id.
            var userId = jwt.ExtractUserId();
            var extractParentId = new ExtractParentId(dbContext);
            var parentId = await extractParentId.GetParentIdAsync(userId);
            var isParentUser = parentId == userId;
            var pipelines = new List<PipelineDealsDto>();

            if (isParentUser)
            {
                pipelines = await FetchPipelinesForParent(parentId);
            }
            else
            {
                pipelines = await FetchPipelinesForChildUser(userId);
            }
            
            // An empty result is reported as 404 rather than a 200 with an empty list.
            if (!pipelines.Any())
            {
                return new ResponseType
                {
                    StatusCode = 404,
                    Message = "No pipeline and deals found."
                };
            }

            return new ResponseType
            {
                StatusCode = 200,
                Message = "Pipeline and Deals fetch successfully.",
                Data = pipelines
            };
        }
        catch (Exception e)
        {
            // The inner exception's message is preferred because wrapped errors, such as a
            // database error inside an EF update exception, carry the real cause there.
            return new ResponseType
            {
                StatusCode = 500,
                Message = e.InnerException?.Message ?? e.Message
            };
        }
    }
    /// <summary>
    /// Reads only the parent's top-level pipelines (ParentId null) without change tracking, loading
    /// boards and deals both for each pipeline and for its direct children.
    /// </summary>
    private async Task<List<PipelineDealsDto>> FetchPipelinesForParent(Guid parentId)
    {
       // Descending order on a boolean puts pipelines that have children first; within each group
       // the order is alphabetical by name.
       var pipelines = await dbContext.Pipelines
            .AsNoTracking()
            .Include(p => p.Boards)
            .ThenInclude(p => p.Deals) 
            .Include(p => p.Children) 
            .ThenInclude(p => p.Boards)
            .ThenInclude(p => p.Deals)
            .OrderByDescending(p => p.Children.Any())
            .ThenBy(p => p.Name)
            .Where(p => p.UserId == parentId && p.ParentId == null)
            .ToListAsync();

        var pipelineList = new List<PipelineDealsDto>();

        // A pipeline with children lists deals only under its children, and its own boards' deals
        // are left out; a pipeline without children gets an empty child list and the deals of all
        // its boards in one flat list.
        pipelineList = pipelines.Select(p => new PipelineDealsDto
        {
            Id = p.Id,
            Label = p.Name,
            ChildPipelines = p.Children.Any()? p.Children.Select(c => new ChildPipelineDto
            {
                Id = c.Id,
                Label = c.Name,
                Deals = c.Boards.SelectMany(b => b.Deals).Select(d => new DealInPipelineDto
                {
                    Id = d.Id,
                    Label = d.Name
                }).ToList()
            }).ToList(): new List<ChildPipelineDto>(),
            Deals = !p.Children.Any()? p.Boards.SelectMany(b => b.Deals).Select(d => new DealInPipelineDto
            {
                Id = d.Id,
                Label = d.Name
            }).ToList():new List<DealInPipelineDto>()
        }).ToList();

        return pipelineList;
    }
}
