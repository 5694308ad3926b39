/*
 * Maintains pipeline relationships in three ways: it loads deals with their team or user links for
 * reading, it replaces the team and user assignments of every pipeline whose ParentId matches a
 * given pipeline, and it stages a copy of a pipeline's board layout. Assignment changes first
 * clear the loaded join collection and then add fresh join rows. Each helper saves on its own, so
 * the join collections must be loaded before the remove helpers run. The copied pipeline is only
 * added to the context, and a later SaveChangesAsync persists it.
 */
using Azure;
using syreren.Configurations;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Response;
using syreren.Migrations;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Kiota.Abstractions;
using System.Linq;
using System.Xml.Linq;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        #region Pipeline Function
        /// <summary>
        /// Returns the deals whose Id is in dealIds, with their team links and teams loaded. The
        /// query is untracked, so edits to the result are not saved through the context. An empty
        /// list yields no deals.
        /// </summary>
        private async Task<List<Deal>> GetDealsWithTeamsAsync(List<Guid> dealIds)
        {
            return await _context.Deals.AsNoTracking().Where(d => dealIds.Contains(d.Id))
                .Include(d => d.DealTeams)
                .ThenInclude(dt => dt.Team)
                .ToListAsync();
        }
        /// <summary>
        /// Same as GetDealsWithTeamsAsync, but loads the user links and users instead of teams.
        /// </summary>
        private async Task<List<Deal>> GetDealsWithUsersAsync(List<Guid> dealIds)
        {
            return await _context.Deals.AsNoTracking().Where(d => dealIds.Contains(d.Id))
               .Include(d => d.DealUsers)
               .ThenInclude(du => du.User)
              .ToListAsync();
        }
        private async Task UpdateChildPipelines(Guid pipelineId, UpdatePipelineDto updatePipelineDto)
        {
            // The remove helpers work on these loaded collections, so both includes must stay.
            List<Pipeline>? childPipelines = await _context.Pipelines
                .Where(p => p.ParentId == pipelineId)
                .Include(p => p.PipelineTeams)
                .Include(p => p.PipelineUsers)
                .ToListAsync();

            foreach (var childPipeline in childPipelines)
            {

                // A null or empty TeamIds clears every team link, and a non-empty list replaces
                // them. For example, TeamIds [A, B] on a child linked to C leaves it linked to A
                // and B. The else-if test always holds once it is reached.
                if (updatePipelineDto.TeamIds == null || updatePipelineDto.TeamIds.Count == 0)
                {
                    await RemoveAssignPipelineToTeams(childPipeline);
                }
                else if (updatePipelineDto.TeamIds.Count > 0)
                {
                    await RemoveAssignPipelineToTeams(childPipeline);
                    await AssignPipelineToTeams(updatePipelineDto.TeamIds, childPipeline);
                }

                // Users follow the same clear-or-replace rule as teams.
                if (updatePipelineDto.UserIds == null || updatePipelineDto.UserIds.Count == 0)
                {
                    await RemoveAssignPipelineToUsers(childPipeline);
                }
                else if (updatePipelineDto.UserIds.Count > 0)
                {
                    await RemoveAssignPipelineToUsers(childPipeline);
                    await AssignPipelineToUsers(updatePipelineDto.UserIds, childPipeline);
                }

                _context.Pipelines.Update(childPipeline);
            }
            // The helpers above have already saved after each step, so this save mainly persists
            // the Update calls.
            await _context.SaveChangesAsync();
        }


        private async Task AssignPipelineToUsers(List<Guid> userIds, Pipeline pipeline)
        {
            // Adds one join row per id without checking for existing links or repeats, which is
            // why callers clear old links first. A repeated id gives two rows.
            foreach (var userId in userIds)
            {
                PipelineUser pipelineUser = new PipelineUser()
                {
                    PipelineId = pipeline.Id,
                    UserId = userId
                };
                _context.PipelineUsers.Add(pipelineUser);
            }
            await _context.SaveChangesAsync();
        }
        private async Task RemoveAssignPipelineToUsers(Pipeline pipeline)
        {
            // ToList copies the collection, so removing from the original during the loop does not
            // disturb enumeration.
            foreach (var item in pipeline.PipelineUsers.ToList())
            {
                pipeline.PipelineUsers.Remove(item);
            }
            await _context.SaveChangesAsync();
        }
        private async Task AssignPipelineToTeams(List<Guid> teamIds, Pipeline pipeline)
        {
            foreach (var teamId in teamIds)
            {
                PipelineTeam pipelineUser = new PipelineTeam()
                {
                    PipelineId = pipeline.Id,
                    TeamId = teamId
                };
                _context.PipelineTeams.Add(pipelineUser);
            }
            await _context.SaveChangesAsync();
        }
        private async Task RemoveAssignPipelineToTeams(Pipeline pipeline)
        {
            // Copied for the same reason as in RemoveAssignPipelineToUsers.
            foreach (var item in pipeline.PipelineTeams.ToList())
            {
                pipeline.PipelineTeams.Remove(item);
            }
            await _context.SaveChangesAsync();
        }
        private async Task CreateChildPipeline(Guid pipelineId)
        {
            try
            {
                // Loads the source pipeline with its related collections. An unknown id leaves it
                // null, and the copy step below is then skipped.
                Pipeline? childPipeline = await _context.Pipelines.Where(x => x.Id == pipelineId)
                    .Include(pipe => pipe.Products)
                    .Include(pipe => pipe.PipelineTeams)
                    .Include(pipe => pipe.PipelineUsers)
                    .Include(pipe => pipe.Boards)
                    .FirstOrDefaultAsync();

                if (childPipeline != null)
                {
                    // A split query sends the many deal collections as separate SQL queries
                    // instead of one wide join. The boards loaded here replace the Boards included
                    // above.
                    List<Board>? allBoards = await _context.Boards
                        .AsSplitQuery()
                        .Where(b => b.PipelineId == pipelineId)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.Notes)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.Attachments)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.DealProducts)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.DealTeams)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.DealUsers)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.ContactDeals)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.Activities)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.DealTags)
                        .Include(board => board.Deals)
                        .ThenInclude(deal => deal.DealLogs)
                        .ToListAsync();

                    childPipeline.Boards = allBoards;
                }

                DetachIntities(childPipeline, "singlePipeline");

                if (childPipeline != null)
                {
                    string ClonedPipelineName = await GetPipelineCloneName(childPipeline.Name);

                    // Takes the highest Index across all pipelines, or 0 when none exist. With
                    // indexes 1, 4 and 7, the new pipeline gets 8.
                    int numIndex = await _context.Pipelines.OrderByDescending(x => x.Index).Select(x => x.Index).FirstOrDefaultAsync();

                    // Create a new pipeline with cloned data
                    var clonedPipeline = new Pipeline
                    {
                        UserId = childPipeline.UserId,
                        Name = ClonedPipelineName,
                        ParentId = childPipeline.ParentId,
                        Boards = childPipeline.Boards.Select(b => new Board
                        {
                            Index = b.Index,
                            Name = b.Name,
                            Color = b.Color,
                            BoardType = b.BoardType,
                        }).ToList(),
                        Index = ++numIndex
                    };

                    // Only the Index, Name, Color and BoardType of each board are copied, so the
                    // new pipeline gets empty boards. It keeps the source's UserId and ParentId.
                    // It is only added here and is saved at the caller's next SaveChangesAsync.
                    _context.Pipelines.Add(clonedPipeline);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
