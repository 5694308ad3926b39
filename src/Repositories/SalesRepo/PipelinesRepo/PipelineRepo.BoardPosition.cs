/*
 * Reorders the boards of one pipeline by writing each requested board's Index inside a single
 * database transaction. Boards are matched only if their pipeline belongs to the caller's parent
 * account, resolved from the JWT user. The result is a status code and message rather than an
 * exception: 404, 409, 204 or 500.
 */
using AutoMapper;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Response;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {

        public async Task<DynamicResponseType<UpdatePipelineBoardPositionResponse>> UpdatePipelineBoardPosition(UpdatePipelineBoardPositionRequestDto updatePipelineBoardPositionRequestDto , Guid pipelineId)
        {
            var responseData = new DynamicResponseType<UpdatePipelineBoardPositionResponse>();
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                var userId = _jwt.ExtractUserId();
                var _extractParentId = new ExtractParentId(_context);
                var parentId = await _extractParentId.GetParentIdAsync(userId);
                // Checks only the first listed board, by owner and not by pipeline; an empty
                // Boards list makes First() throw, which the catch turns into a 500.
                var exicting = await _context.Boards.Where(query => query.Id == updatePipelineBoardPositionRequestDto.Boards.First().BoardId && query.Pipeline.UserId == parentId).FirstOrDefaultAsync();
                if(exicting == null)
                {
                    responseData.StatusCode = 404;
                    responseData.Message = "No such board found on the server!";
                    return responseData;
                }
                foreach (var board in updatePipelineBoardPositionRequestDto.Boards)
                {

                    // Each board must be in the route's pipeline and owned by the parent account,
                    // so one foreign ID rejects the whole batch.
                    var existingBoard = await _context.Boards.FirstOrDefaultAsync(query => query.Id == board.BoardId && query.PipelineId == pipelineId && query.Pipeline.UserId == parentId);
                    if (existingBoard == null)
                    {
                        await transaction.RollbackAsync();
                        responseData.StatusCode = 409;
                        responseData.Message = "There are conflicts with the provided board IDs; some of the provided board IDs are not in the current pipeline.";
                        return responseData;
                    }
                    // For example, entries {A,0} and {B,1} set A.Index to 0 and B.Index to 1;
                    // indexes are taken as given, without range or duplicate checks.
                    existingBoard.Index = board.BoardIndex;
                    _context.Boards.Update(existingBoard);
                }
                // One save writes every index change, and the commit after it makes them all take
                // effect together.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();
                responseData.StatusCode = 204;
                responseData.Message = "Pipeline boards position updated successfully!";
                return responseData;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                responseData.StatusCode = 500;
                // Prefers the inner exception's message, since database errors are often wrapped.
                responseData.Message = ex.InnerException?.Message ?? ex.Message;
                return responseData;
            }
            finally
            {
                // Runs on every path, including the early 404 and 409 returns.
                await transaction.DisposeAsync();
            }
        }

    }
}
