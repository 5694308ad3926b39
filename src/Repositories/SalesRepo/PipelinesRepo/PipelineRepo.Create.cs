#region using
using AutoMapper;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
#endregion
namespace syreren.Repositories.SalesRepo.PipelinesRepo
{

    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// Creates a new pipeline in the system.
        /// </summary>
        /// <param name="pipelineDto">An object containing the pipeline details.</param>
        /// <returns>A <see cref="ResponseType"/> indicating the result of the operation.</returns>
        /// <remarks>
        /// This method performs the following steps:
        /// 1. Begins a transaction to ensure atomicity of operations.
        /// 2. Validates that both users and teams are not specified simultaneously.
        /// 3. Extracts the user ID from the JWT and retrieves the parent user ID.
        /// 4. Checks if a pipeline with the same name already exists for the parent user.
        /// 5. Retrieves the highest index of the existing pipelines.
        /// 6. Creates a new pipeline and associates it with a parent pipeline if specified.
        /// 7. If a parent pipeline is specified, copies the boards and moves the associated deals.
        /// 8. Adds the new pipeline to the database and saves changes.
        /// 9. Assigns the new pipeline to the specified teams and users.
        /// 10. Commits the transaction and returns a success response.
        /// In case of an error, the transaction is rolled back and an error response is returned.
        /// </remarks>
        public async Task<ResponseType> CreatePipelineAsync(PipelineCreateDto pipelineDto)
        {
            // Every SaveChangesAsync below runs inside this transaction. The early returns leave
            // without committing, and nothing has been saved by then.
            await using var transaction = await _context.Database.BeginTransactionAsync();

            var response = new ResponseType();

            try
            {
                List<Deal> deals = []; // Initialize the list to hold the deals that will be copied

                Pipeline? existingPipeline = new Pipeline(); // Creates a new pipeline instance

                // Only the case with both lists non-empty is rejected. Users alone, teams alone or
                // neither are all accepted.
                if (pipelineDto.TeamIds is not null && pipelineDto.TeamIds.Any() && pipelineDto.UserIds is not null && pipelineDto.UserIds.Any())
                {
                    response.StatusCode = 409; // Conflict status code
                    response.Message = "You cannot specify both users and teams at the same time. Please select either users or teams, but not both.";
                    return response;
                }

                // Extract the user id from the token
                var userId = _jwt.ExtractUserId();
                var sub = userId;
                // Extract the parent user id
                var extractParentId = new ExtractParentId(_context);
                // The pipeline belongs to the parent account, and duplicate names are checked
                // against that account, not against the signed-in user.
                var parentId = await extractParentId.GetParentIdAsync(sub);

                // Check if the pipeline name already exists for the parent user
                if (await _context.Pipelines.AnyAsync(p => p.Name == pipelineDto.Name && p.UserId == parentId))
                {
                    response.StatusCode = 409; // Conflict status code
                    response.Message = $"Pipeline with the name '{pipelineDto.Name}' already exists!";
                    return response;
                }

                // Get the highest index
                var index = await _context.Pipelines
                    .OrderByDescending(x => x.Index)
                    .Select(x => x.Index)
                    .FirstOrDefaultAsync();

                // Define the new pipeline
                Pipeline newPipeline = new Pipeline();

                if (pipelineDto.ParentPipelineId.HasValue) // If the parent pipeline ID is provided, assign the parent pipeline
                {
                    newPipeline = new Pipeline()
                    {
                        Name = pipelineDto.Name,
                        UserId = parentId, // Set the user ID to the parent ID
                        ParentId = pipelineDto.ParentPipelineId // Set the parent pipeline ID
                    };
                    // The highest index is taken across all accounts' pipelines, not only this
                    // one. With a highest of 7, the new pipeline gets 8. With no pipelines, the
                    // default 0 becomes 1.
                    newPipeline.Index = ++index; // Increment the index for the new pipeline
                    
                    // Copy the boards from the existing pipeline to the new pipeline
                    // Ensures that the boards are only fetched for the specific pipeline
                    existingPipeline = await _context.Pipelines
                        .Where(query => query.Id == pipelineDto.ParentPipelineId && query.UserId == parentId)
                        .Include(query => query.Boards)
                        .FirstOrDefaultAsync();

                    // Null when the parent id belongs to another account. ParentId is still
                    // recorded, but no boards or deals come across.
                    if (existingPipeline is not null)
                    {
                        // Get the boards associated with the existing pipeline
                        var boardIds = existingPipeline.Boards.Select(query => query.Id).ToList();
                        deals = await _context.Deals
                            .Where(query => boardIds.Contains(query.BoardId))
                            .Include(query => query.Board) // Ensure that the board is included if needed
                            .ToListAsync();
                    }
                }
                else // If no parent pipeline is provided, create a new pipeline
                {
                    // Creates a new pipeline without a parent ID
                    newPipeline = new Pipeline()
                    {
                        Name = pipelineDto.Name,
                        UserId = parentId, // Set the user ID to the parent ID
                    };
                    newPipeline.Index = ++index; // Increment the index for the new pipeline
                }

                // Add the new pipeline to the database
                _context.Pipelines.Add(newPipeline);
                // Saved here so the generated Id exists before any board uses it as PipelineId.
                await _context.SaveChangesAsync(); // Save changes to the database
                var newPipelineId = newPipeline.Id; // Get the new pipeline ID

                // Copy boards and move deals from the existing pipeline to the new pipeline
                if (pipelineDto.ParentPipelineId.HasValue && deals.Count > 0)
                {
                    // The lookup can't be null here, because deals is only filled when it was
                    // found. A parent whose boards hold no deals skips this copy and uses the
                    // request's boards instead.
                    foreach (var board in existingPipeline!.Boards)
                    {
                        var newBoard = new Board
                        {
                            Index = board.Index,
                            Name = board.Name,
                            Color = board.Color,
                            PipelineId = newPipelineId,
                            BoardType = board.BoardType
                        };
                        _context.Boards.Add(newBoard);
                        // Saved per board so that newBoard.Id is generated before the deals below
                        // are pointed at it.
                        await _context.SaveChangesAsync();

                        // Since we are going to change the BoradId for the deals, let use foreach to change
                        // each of the deals to the new board
                        foreach (var deal in deals.Where(deal => deal.BoardId == board.Id))
                        {
                            // FindAsync returns the instance already tracked from the deals query
                            // without another round trip.
                            var updateDeal = await _context.Deals.FindAsync(deal.Id);
                            if (updateDeal is not null)
                            {
                                // Deals are moved, not copied, so the parent pipeline's boards
                                // lose these deals.
                                updateDeal.BoardId = newBoard.Id;
                                _context.Deals.Update(updateDeal);
                                await _context.SaveChangesAsync();
                            }
                        }
                    }
                }
                else if (pipelineDto.Boards.Count > 0)
                {
                    foreach (var board in pipelineDto.Boards)
                    {
                        var newBoard = new Board
                        {
                            Index = board.index,
                            Name = board.Name,
                            Color = board.Color,
                            PipelineId = newPipelineId,
                            BoardType = board.BoardType
                        };
                        _context.Boards.Add(newBoard);
                    }
                    // Request boards need no generated ids in between, so one save covers them
                    // all.
                    await _context.SaveChangesAsync();
                }

                // If the current user is not the parent user, add it to the collection so that the pipelines will be created accordingly
                pipelineDto.TeamIds ??= [];
                pipelineDto.UserIds ??= [];
                if (sub != parentId && !pipelineDto.TeamIds.Any()) pipelineDto.UserIds.Add(sub);

                // For teams use AssignPipelineToTeams method
                if (pipelineDto.TeamIds.Any()) await AssignPipelineToTeams(pipelineDto.TeamIds, newPipeline);
                // For users use AssignPipelineToUsers method
                if (pipelineDto.UserIds.Any()) await AssignPipelineToUsers(pipelineDto.UserIds, newPipeline);

                response.StatusCode = 200; // Set the response status code to 200 OK
                // Commit happens only after both assignments succeed, so a failure in either
                // undoes the pipeline, its boards and the moved deals.
                await transaction.CommitAsync(); // Commit the transaction
                response.Message = "Pipeline created successfully!";
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync(); // Rollback the transaction if an error occurs
                                                   // Set the response status code for internal server error
                response.StatusCode = 500; // Internal server error
                // EF Core wraps database errors in DbUpdateException, so the inner message carries
                // the database's reason when there is one.
                response.Message = ex.InnerException?.Message ?? ex.Message; // Detailed error message
            }
            return response; // Return the response
        }
    }
}
