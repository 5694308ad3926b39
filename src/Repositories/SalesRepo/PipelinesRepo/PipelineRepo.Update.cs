/*
 * Updates a pipeline owned by the caller's parent account inside one database transaction. It
 * renames the pipeline and edits, removes and adds its boards. It then replaces the user or team
 * assignments and passes the same request on to child pipelines. Any exception rolls the whole
 * update back and returns a 500 result.
 */
using syreren.Utils.Helper;
using syreren.DTO.Sales.PipelineDto;
using syreren.Utils.ResponseTypes;
using syreren.Models;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    public async Task<ResponseType> UpdatePipeline(UpdatePipelineDto updatePipelineDto)
    {
        // The pipeline lookup and the name check are scoped to the parent id, not the caller's own
        // id, so users under one parent share the same pipelines.
        var userId = _jwt.ExtractUserId();

        var parentId = await new ExtractParentId(_context).GetParentIdAsync(userId);
        var pipelineResult = new ResponseType();
        
        // Users and teams are mutually exclusive, and this is checked before the transaction
        // opens. An empty list counts as not specified, so sending both lists empty passes here.
        if (updatePipelineDto.TeamIds != null && updatePipelineDto.TeamIds.Any() && updatePipelineDto.UserIds != null && updatePipelineDto.UserIds.Any())
        {
            pipelineResult.StatusCode = 409;
            pipelineResult.Message = "You cannot specify both users and teams at the same time. Please select either users or teams, but not both.";
            return pipelineResult;
        }

        // Early returns below leave without committing, and disposing an uncommitted transaction
        // rolls it back.
        await using var transaction = await _context.Database.BeginTransactionAsync();
        try
        {
            var pipeline = await _context.Pipelines
                .Include(x => x.Boards)
                .Include(x => x.Children)
                .Include(x => x.PipelineTeams)
                .Include(x => x.PipelineUsers)
                .FirstOrDefaultAsync(x => x.Id == updatePipelineDto.PipelineId && x.UserId == parentId);
            if (pipeline is null)
            {
                pipelineResult.StatusCode = 404;
                pipelineResult.Message = "No such pipeline found!";
                return pipelineResult;
            }

            // Names must be unique per parent, excluding the pipeline itself. For example,
            // renaming pipeline 5 to "Sales" when pipeline 7 of the same parent is already "Sales"
            // returns 409, while keeping pipeline 5's own name passes.
            var pipelineNameExists = _context.Pipelines.Any(p => p.Name == updatePipelineDto.Name && p.UserId == parentId && p.Id != updatePipelineDto.PipelineId);
            if (pipelineNameExists)
            {
                pipelineResult.StatusCode = 409;
                pipelineResult.Message = $"Pipeline with the name '{updatePipelineDto.Name}' already exists!";
                return pipelineResult;
            }
            
            pipeline.Name = updatePipelineDto.Name;
            pipeline.UpdatedAt = DateTime.UtcNow;
            _context.Pipelines.Update(pipeline);

            var pipelineBoards = pipeline.Boards.Select(query => query.Id).ToList();
      
            var dealAssignedPipelineUserTeamIds = await _context.Deals.AsNoTracking().Where(d => pipelineBoards.Contains(d.BoardId))
                .Include(d => d.DealTeams)
                .Include(d => d.DealUsers)
                .Select(query => query.Id)
                .ToListAsync();

            // An empty board list leaves the existing boards untouched rather than deleting them
            // all.
            if (updatePipelineDto.Boards.Any())
            {
                foreach (var board in updatePipelineDto.Boards.Where(b => b.Id != null))
                {
                    var b = pipeline.Boards.FirstOrDefault(x => x.Id == board.Id);
                    if (b is not null)
                    {
                        b.Name = board.Name;
                        b.Index = board.index;
                        b.Color = board.Color;
                        _context.Boards.Update(b);
                    }
                }
                
                // Edits to existing boards are saved before the set of boards is reconciled.
                await _context.SaveChangesAsync();

                var existingBoardIds = pipeline.Boards.Select(x => x.Id).ToList();
                // Boards sent with no Id yield null here. Such a null is never among the existing
                // ids, so those boards fall into the add step.
                var updatedBoardIds = updatePipelineDto.Boards.Select(x => x.Id).ToList();

                // Step 1: Find Boards that exist in DB but missing in DTO
                var BoardIdsToRemoveIds = existingBoardIds.Except(updatedBoardIds).ToList();

                // Step 2: Remove Boards that exist in DB but missing in updated List
                var BoardIdsToRemove = pipeline.Boards.Where(x => BoardIdsToRemoveIds.Contains(x.Id)).ToList();
                foreach (var Board in BoardIdsToRemove)
                {
                    pipeline.Boards.Remove(Board);
                }

                // Step 3: Add new Boards that exist in DTO but missing in DB
                var newBoards = updatePipelineDto.Boards.Where(x => !existingBoardIds.Contains(x.Id)).ToList();
                foreach (var newBoard in newBoards)
                {
                    var Board = new Board
                    {
                        Index = newBoard.index,
                        Name = newBoard.Name,
                        Color = newBoard.Color,
                        PipelineId = pipeline.Id,
                    };

                    pipeline.Boards.Add(Board);
                }
                
                _context.Pipelines.Update(pipeline);
                await _context.SaveChangesAsync();
            }

            // Assignments are cleared first and then rebuilt from the request. If neither list is
            // given, the pipeline ends up with no user or team assignments.
            await RemoveAssignPipelineToUsers(pipeline);
            await RemoveAssignPipelineToTeams(pipeline);
            
            if (updatePipelineDto.TeamIds != null && updatePipelineDto.TeamIds.Count > 0)
            {
                await AssignPipelineToTeams(updatePipelineDto.TeamIds, pipeline);
            }

            if (updatePipelineDto.UserIds != null && updatePipelineDto.UserIds.Count > 0)
            {
                await AssignPipelineToUsers(updatePipelineDto.UserIds, pipeline);
            }

            // Child pipelines receive the same DTO, and this runs within the same transaction.
            if (pipeline.Children.Any())
            {
                await UpdateChildPipelines(pipeline.Id, updatePipelineDto);
            }

            pipelineResult.StatusCode = 200;
            await transaction.CommitAsync();
            pipelineResult.Message = "Pipeline updated successfully!";
            return pipelineResult;
        }
        catch (Exception ex)
        {
            await transaction.RollbackAsync();
            pipelineResult.StatusCode = 500;
            // The inner exception's message is preferred, falling back to the outer message when
            // there is no inner exception.
            pipelineResult.Message = ex.InnerException?.Message ?? ex.Message;
            return pipelineResult;
        }
    }
}
