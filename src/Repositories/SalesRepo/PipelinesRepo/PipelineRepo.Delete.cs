/*
 * Soft-deletes a pipeline by setting IsDeleted on it, its boards, deals and activities, its direct
 * child pipelines and their boards, deals and activities, and the products tied to its id. All of
 * this runs inside one database transaction. The hierarchy is loaded eagerly, flagged and saved,
 * and then the products are queried, flagged and saved. The commit happens only after both saves
 * succeed, and any exception rolls back and returns a 500 response.
 */
using syreren.Models;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        public async Task<ResponseType> DeletePipelineAsync(Guid Id)
        {
            ResponseType res = new ResponseType();

            // The transaction spans both SaveChangesAsync calls, so the hierarchy flags and
            // product flags are committed together or not at all.
            using var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // Only the collections loaded here get flagged below. Grandchild pipelines and
                // anything under them are not included, so they keep their current state.
                var pipeline = await _context.Pipelines
                    .Include(p => p.Boards)
                    .ThenInclude(b => b.Deals)
                    .ThenInclude(d => d.Activities)
                    .Include(p => p.Children)
                    .ThenInclude(c => c.Boards)
                    .ThenInclude(b => b.Deals)
                    .ThenInclude(d => d.Activities)
                    .FirstOrDefaultAsync(x => x.Id == Id);

                // An unknown id returns 404 before any change; the using declaration disposes the
                // transaction without committing it.
                if (pipeline == null)
                {
                    res.StatusCode = 404;
                    res.Message = "No such pipeline found!";
                    return res;
                }

                pipeline.IsDeleted = true;

                foreach (var board in pipeline.Boards)
                {
                    board.IsDeleted = true;

                    foreach (var deal in board.Deals)
                    {
                        deal.IsDeleted = true;

                        foreach (var act in deal.Activities)
                        {
                            act.IsDeleted = true;
                        }
                    }
                }

                foreach (var child in pipeline.Children)
                {
                    child.IsDeleted = true;

                    foreach (var board in child.Boards)
                    {
                        board.IsDeleted = true;

                        foreach (var deal in board.Deals)
                        {
                            deal.IsDeleted = true;

                            foreach (var act in deal.Activities)
                            {
                                act.IsDeleted = true;
                            }
                        }
                    }
                }

                // This save writes the flags on all tracked entities loaded above. The products
                // are fetched afterwards and saved in a second round.
                await _context.SaveChangesAsync();

                // Only products whose PipelineId matches this pipeline are flagged; products of
                // child pipelines are not queried.
                var products = await _context.Products.Where(x => x.PipelineId == pipeline.Id).ToListAsync();

                products.ForEach(x => x.IsDeleted = true);

                _context.Products.UpdateRange(products);

                await _context.SaveChangesAsync();

                // Commit transaction
                await transaction.CommitAsync();

                res.StatusCode = 200;
                res.Message = "Pipeline deleted successfully!";

                return res;
            }
            catch (Exception ex)
            {
                // Rollback transaction
                await transaction.RollbackAsync();

                res.StatusCode = 500;
                // The inner exception's message is used when present, otherwise the outer
                // exception's message.
                res.Message = ex.InnerException?.Message ?? ex.Message;
                return res;
            }
        }
    }
}
