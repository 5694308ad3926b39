/*
 * Clones sales pipelines within the same EF Core context. Each method loads a source pipeline and
 * its related data by id, passes the result to DetachIntities, then adds a new pipeline named by
 * GetPipelineCloneName and placed at the next free Index. CreatePipelineWithChildren copies a
 * parent together with each of its child pipelines, and CreatePipeline copies a single pipeline.
 * Boards are rebuilt from four fields only. SaveChanges is not called here, so the new entities
 * stay pending on the context.
 */
using syreren.Configurations;
using syreren.Models;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// Builds a new top-level pipeline plus one new child pipeline for each child of the
        /// source, linking every copied child to the new parent.
        /// </summary>
        private async Task CreatePipelineWithChildren(Guid pipelineId)
        {
            try
            {
                // Only Children is included here, because each child's own collections are filled
                // one by one in the loop below.
                var PipelineWithChilds = await _context.Pipelines
                   .Where(x => x.Id == pipelineId)
                   .Include(x => x.Children)
                   .FirstOrDefaultAsync();

                // If no pipeline has this id, nothing is loaded or added, though DetachIntities is
                // still called with null.
                if (PipelineWithChilds != null)
                {
                    foreach (var child in PipelineWithChilds.Children)
                    {
                        // Each child costs four separate queries, so a parent with 3 children
                        // makes 12 round trips after the first query.
                        child.Products = await _context.Products
                            .Where(p => p.PipelineId == child.Id)
                            .ToListAsync();

                        child.PipelineTeams = await _context.PipelineTeams
                            .Where(pt => pt.PipelineId == child.Id)
                            .ToListAsync();

                        child.PipelineUsers = await _context.PipelineUsers
                            .Where(pu => pu.PipelineId == child.Id)
                            .ToListAsync();

                        // AsSplitQuery sends each included collection as its own SQL query, so
                        // nine deal collections do not multiply into one huge joined result.
                        child.Boards = await _context.Boards.AsSplitQuery()
                        .Where(b => b.PipelineId == child.Id)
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
                    }
                }

                // Runs after all loading is done, so it receives the complete graph built above.
                DetachIntities(PipelineWithChilds, "PipelineWithChilds");

                if (PipelineWithChilds != null)
                {
                    string clonedParentPipelineName = await GetPipelineCloneName(PipelineWithChilds.Name );
                     
                    // Picks the highest Index over all pipelines. If it is 7, the new parent gets
                    // 8. With no rows, FirstOrDefaultAsync on int? yields null, so index starts at
                    // 0 and the parent gets 1.
                    int? lastIndex = await _context.Pipelines
                   .OrderByDescending(x => x.Index)
                   .Select(x => x.Index)
                   .FirstOrDefaultAsync();

                    int index = lastIndex ?? 0;

                    // ParentId null makes the copy a top-level pipeline even when the source
                    // pipeline had a parent.
                    var parentPipeline = new Pipeline
                    {
                        UserId = PipelineWithChilds.UserId,
                        Name = clonedParentPipelineName,
                        ParentId = null,
                        Index = ++index,
                    };
                    _context.Pipelines.Add(parentPipeline);

                    foreach (var singlePipeline in PipelineWithChilds.Children)
                    {
                        string clonedChildPipelineName = await GetPipelineCloneName(singlePipeline.Name);
                      
                        // ParentId is read from the parent added above, tying this copy to the new
                        // parent rather than the source. Boards are new objects carrying only
                        // Index, Name, Color and BoardType, so deals are not copied.
                        var pipeline = new Pipeline
                        {
                            UserId = singlePipeline.UserId,
                            Name = clonedChildPipelineName,
                            ParentId = parentPipeline.Id,
                            Boards = singlePipeline.Boards.Select(b=> new Board { Index = b.Index, Name = b.Name , Color = b.Color , BoardType = b.BoardType}).ToList()
                        };
                        _context.Pipelines.Add(pipeline);
                    }
                }
            }
            catch (Exception ex)
            {
                // A bare throw rethrows the caught exception with its original stack trace.
                throw ;
            }
        }

        /// <summary>
        /// Clones one pipeline without its children into a new top-level pipeline at the next free
        /// Index.
        /// </summary>
        private async Task CreatePipeline(Guid pipelineId)
        {
            try
            {
                var singlePipeline = await _context.Pipelines
                   .Where(x => x.Id == pipelineId)
                   .Include(pipe => pipe.Products)
                   .Include(pipe => pipe.PipelineTeams)
                   .Include(pipe => pipe.PipelineUsers)
                   .Include(pipe => pipe.Boards)
                   .FirstOrDefaultAsync();


                if (singlePipeline != null)
                {
                    // Replaces the Boards loaded by the Include above with boards whose deals and
                    // the deals' nine collections are also loaded.
                    singlePipeline.Boards = await _context.Boards.AsSplitQuery()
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

                }

                // Called even when no pipeline matched, in which case it receives null.
                DetachIntities(singlePipeline, "singlePipeline");

                if (singlePipeline != null)
                {
                    string clonedParentPipelineName = await GetPipelineCloneName(singlePipeline.Name);

                    int? lastIndex = await _context.Pipelines
                   .OrderByDescending(x => x.Index)
                   .Select(x => x.Index)
                   .FirstOrDefaultAsync();

                    int index = lastIndex ?? 0;

                    // Index is set after the Boards list is built, and like the other clone it
                    // copies only four board fields.
                    var pipeline = new Pipeline
                    {
                        UserId = singlePipeline.UserId,
                        Name = clonedParentPipelineName,
                        ParentId = null,
                        Boards = singlePipeline.Boards.Select(b => new Board
                        {
                            Index = b.Index,
                            Name = b.Name,
                            Color = b.Color,
                            BoardType = b.BoardType
                        }).ToList(),
                        Index = ++index
                    };
                    _context.Pipelines.Add(pipeline);
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
    }
}
