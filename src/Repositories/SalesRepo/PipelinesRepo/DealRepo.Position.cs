/*
 * Reorders a pipeline's boards, and the deals inside each board, in one database transaction,
 * taking each item's new index from its place in the request lists. The caller's workspace id is
 * resolved from the JWT user, and the pipeline, boards and deals are matched against that
 * workspace and pipeline before they change. A deal that lands on a different board gets a deal
 * log entry naming its old and new board. A missing deal rolls everything back with 409, and an
 * exception rolls back with 500.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;


public partial class DealRepo : IDealRepo
{
    public async Task<DynamicResponseType<UpdateDealPositionResponse>> UpdateDealPositionRepoAsync(
        Guid pipelineId, UpdateDealPositionRequestDto updateDealPositionRequestDto)
    {
        var responseType = new DynamicResponseType<UpdateDealPositionResponse>();

        // Every SaveChangesAsync below runs inside this transaction, so the per-item saves become
        // permanent only at commit.
        await using var transaction = await dB.Database.BeginTransactionAsync();
        try
        {
            var userId = _jwtToken.ExtractUserId();
            var parentId = new ExtractParentId(dB);
            // Pipelines and deals are matched on this resolved id, not on userId itself.
            var workspaceId = await parentId.GetParentIdAsync(userId);


            var pipeline = await dB.Pipelines.FirstOrDefaultAsync(p => p.Id == pipelineId && p.UserId == workspaceId);
            if (pipeline == null)
            {
                responseType.StatusCode = 404;
                responseType.Message = "The provided pipeline id doesn't exists in the server!";
                return responseType;
            }

            // update the pipeline board position first
            int boardCounter = 0;
            foreach (var board in updateDealPositionRequestDto.Boards)
            {
                var boardModel = await dB.Boards.FirstOrDefaultAsync(b => b.Id == board.BoardId && b.PipelineId == pipelineId);

                // Unknown board ids are skipped without taking an index, so the next valid board
                // gets the next number: for boards [A, missing, B], A gets 0 and B gets 1.
                if (boardModel == null)
                    continue;

                boardModel.Index = boardCounter++;

                dB.Boards.Update(boardModel);
                await dB.SaveChangesAsync();

                // now update the deal order
                int counter = 0;
                // The counter restarts at 0 for each board, so deal indexes are per board.
                foreach (var deal in board.Deals)
                {
                    var dealModel = await dB.Deals
                        .Include(d => d.Board)
                        .Where(d => d.Id == deal.DealId && d.UserId == workspaceId && d.Board.PipelineId == pipelineId)
                        .FirstOrDefaultAsync();

                    // Unlike a missing board, a missing deal aborts the whole request and undoes
                    // boards and deals already saved.
                    if (dealModel == null)
                    {
                        await transaction.RollbackAsync();
                        responseType.StatusCode = 409;
                        responseType.Message =
                            "There are conflicts with the provided deal Id, some of the provided deal IDs doesn't exists in the server.";
                        return responseType;
                    }

                    // add an update deal message that it was moved to new board. 
                    // do only if it's been added to a new board. 
                    // do not add an activity log if it was just dragged and dropped in the same board
                    if (dealModel.BoardId != board.BoardId)
                    {
                        dealModel.MovedFromId = dealModel.BoardId;
                        dealModel.UpdatedAt = DateTime.UtcNow;
                        
                        // Both board names are HTML-encoded because they are inserted into an HTML
                        // note.
                        await _dealLogRepository.CreatDealLog(
                            userId: userId, 
                            dealId: dealModel.Id, 
                            recordNote: $"<div><div>Deal moves to</div>" +
                                        $"<div><strong style='display: flex; align-items: center; gap: 10px;'><span>{System.Net.WebUtility.HtmlEncode(dealModel.Board.Name)}</span> " +
                                        $"&#10132;<span>{System.Net.WebUtility.HtmlEncode(boardModel.Name)}</span></strong></div></div>"
                        );
                    }
                    
                    // The deal query checks only the pipeline, so a deal may move here from any
                    // board of the same pipeline.
                    dealModel.BoardId = board.BoardId;

                    dealModel.Index = counter++;
                    dB.Deals.Update(dealModel);
                    await dB.SaveChangesAsync();

                    dealModel = null;
                }

            }
            
            await transaction.CommitAsync();
            responseType.StatusCode = 204;
            responseType.Message = "Positions updated successfully!";
            return responseType;
        }
        catch (Exception e)
        {
            await transaction.RollbackAsync();
            responseType.StatusCode = 500;
            // The inner exception message is preferred because Entity Framework wraps database
            // errors in an outer exception.
            responseType.Message = e.InnerException?.Message ?? e.Message;
            return responseType;
        }
    }

}
