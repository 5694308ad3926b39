/*
 * Builds the pipeline and deal tree that a child user may see, and changes an activity's status.
 * FetchPipelinesForChildUser resolves the user's parent account and team memberships. It loads
 * that parent's top-level pipelines with their children, boards, deals and membership rows, then
 * filters and shapes them in memory into DTOs. UpdateStatus finds an activity, sets or clears its
 * status, saves it, and then logs the change under the user id taken from the token.
 */
using syreren.Configurations;
using syreren.Models;
using syreren.Utils;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using syreren.DTO.Sales.PipelineDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo : IActivitiesRepo
    {
        /// <summary>
        /// Access comes either from a direct user assignment or through any team the user belongs
        /// to, checked on pipelines, child pipelines and deals alike.
        /// </summary>
        private async Task<List<PipelineDealsDto>> FetchPipelinesForChildUser(Guid userId)
        {
            // Get the correct Parent ID for this user
            var helper = new Utils.Helper.ExtractParentId(dbContext);
            // Only pipelines owned by this parent id are searched, so a user assigned to a
            // pipeline owned by anyone else gets nothing back for it.
            var parentId = await helper.GetParentIdAsync(userId);

            // With no team rows, teamIds is empty and only direct user assignments grant access.
            var teamIds = await dbContext.UserTeams
            .Where(x => x.UserId == userId)
            .Select(x => x.TeamId)
            .ToListAsync();

            // AsSplitQuery runs the many includes as separate queries instead of one large joined
            // result. Pipelines with children come first, then by name, and the later in-memory
            // steps keep that order.
            var pipelines = await dbContext.Pipelines
           .AsNoTracking()
           .Include(p => p.Boards)
               .ThenInclude(b => b.Deals)
               .ThenInclude(d => d.DealUsers)
           .Include(p => p.Boards)
               .ThenInclude(b => b.Deals)
               .ThenInclude(d => d.DealTeams)
           .Include(p => p.Children)
               .ThenInclude(c => c.Boards)
               .ThenInclude(b => b.Deals)
               .ThenInclude(d => d.DealUsers)
           .Include(p => p.Children)
               .ThenInclude(c => c.Boards)
               .ThenInclude(b => b.Deals)
               .ThenInclude(d => d.DealTeams)
           .Include(p => p.Children)
               .ThenInclude(c => c.PipelineUsers)
           .Include(p => p.Children)
               .ThenInclude(c => c.PipelineTeams)
           .Include(p => p.PipelineUsers)
           .Include(p => p.PipelineTeams)
           .AsSplitQuery()
           .OrderByDescending(p => p.Children.Any())
           .ThenBy(p => p.Name)
           .Where(p =>
               p.UserId == parentId && p.ParentId == null &&  // Ensure correct hierarchy
               (p.PipelineTeams.Any(pt => teamIds.Contains(pt.TeamId)) ||
                p.PipelineUsers.Any(pu => pu.UserId == userId) ||
                p.Children.Any(c => c.PipelineTeams.Any(ct => teamIds.Contains(ct.TeamId)) ||
                                    c.PipelineUsers.Any(cu => cu.UserId == userId))))
           .ToListAsync();


            List<PipelineDealsDto> dtoPipelines = new List<PipelineDealsDto>();

            // This filter is stricter than the database one. A pipeline with children is kept only
            // if some child is reachable, and access to the parent alone is not enough. For
            // example, a parent shared with the user's team whose two children are unassigned
            // passes the query but is dropped here. Within each kept pipeline, only reachable
            // children are listed, and deals on either level appear only when the user or one of
            // their teams is on the deal.
            dtoPipelines = pipelines
            .Where(p => !p.ParentId.HasValue && (
                        p.Children.Any() ?
                        p.Children.Any(child =>
                            child.PipelineTeams.Any(ct => teamIds.Contains(ct.TeamId)) ||
                            child.PipelineUsers.Any(cu => cu.UserId == userId)) :
                        // If no children, check parent itself
                        (p.PipelineTeams.Any(pt => teamIds.Contains(pt.TeamId)) ||
                         p.PipelineUsers.Any(pu => pu.UserId == userId))))
            .Select(p => new PipelineDealsDto
            {
                Id = p.Id,
                Label = p.Name,
                ChildPipelines = p.Children
                    .Where(c => c.PipelineTeams.Any(pt => teamIds.Contains(pt.TeamId)) ||
                                c.PipelineUsers.Any(pu => pu.UserId == userId))
                    .Select(cp => new ChildPipelineDto
                    {
                        Id = cp.Id,
                        Label = cp.Name,
                        Deals = cp.Boards
                            .SelectMany(b => b.Deals)
                            .Where(d => d.DealUsers.Any(du => du.UserId == userId) ||
                                        d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)))
                            .Select(d => new DealInPipelineDto
                            {
                                Id = d.Id,
                                Label = d.Name
                            })
                            .ToList()
                    })
                    .ToList(),
                Deals = p.Boards.SelectMany(b => b.Deals)
                                .Where(d => d.DealUsers.Any(du => du.UserId == userId) ||
                                            d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)))
                                .Select(d => new DealInPipelineDto
                                {
                                    Id = d.Id,
                                    Label = d.Name
                                })
                                .ToList()
            })
            .ToList();

            return dtoPipelines;
        }

        public async Task<ResponseType> UpdateStatus(Guid Id, Guid statusId)
        {
            try
            {
                // Extraction happens inside the try, so a failure here also becomes a 500
                // response.
                Guid authUserId = jwt.ExtractUserId();

                Activity? activity = await dbContext.Activities.FindAsync(Id);

                if (activity == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "No activity found"
                    };
                }

                // Guid.Empty means no status, so it clears the field to null instead of storing an
                // empty id.
                activity.ActivityStatusId = statusId == Guid.Empty ? null : statusId;

                dbContext.Activities.Update(activity);
                // The save comes before the log call, so a failure while logging returns 500 even
                // though the new status has already been stored.
                await dbContext.SaveChangesAsync();

                // The activity name is HTML-encoded because it is embedded in the markup of the
                // log message.
                await activityLogsRepo.CreateActivityLog(authUserId, activity.Id, $"<div><div>Activity status updated</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(activity.Name)}</div></div>");

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Status has been changed successfully"
                };
            }
            catch (Exception ex)
            {
                // The inner exception's message is preferred because database errors usually
                // arrive wrapped in an outer exception.
                return new ResponseType
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }
    }

}
