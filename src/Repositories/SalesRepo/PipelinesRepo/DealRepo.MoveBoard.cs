/*
 * Moves a deal to another board of its pipeline, scoped to the owner id derived from the current
 * user. MoveDealBoard checks, in order, that the deal exists, that the target board is in the same
 * pipeline, that a reason is given for boards named Won, Loss or Retrieval, and that any reason
 * ids parse. Only then does it save the move. After that it either records the reason through
 * _dealReasonRepo or writes an HTML log entry through _dealLogRepo. Every outcome, including
 * exceptions, comes back as a status code and message on one DynamicResponseType rather than as a
 * thrown error.
 */
using System;
using System.Threading.Tasks;
using AutoMapper;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Models;
using syreren.Utils;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using static syreren.Utils.ResponseTypes.DynamicResponseType<object>;
using syreren.Utils.Helper;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.Utils.Extensions;
using CsvHelper;
using System.Linq;
using ExcelDataReader;
using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using Google.Cloud.Storage.V1;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
       public partial class DealRepo : IDealRepo
       {
              public async Task<DynamicResponseType<DeleteDealResponseType>> MoveDealBoard(MoveToBoardDto moveToBoardDto)
              {
                     // Every exit path fills in and returns this one response object, so callers
                     // read StatusCode instead of catching exceptions.
                     var dynamicResponseType = new DynamicResponseType<DeleteDealResponseType>();

                     try
                     {
                            var currentUserId = _jwtAuth.ExtractUserId();

                            var extractFixedParentId = new ExtractParentId(_dbContext);
                            // Deals are matched against this id as their UserId, not against the
                            // raw current user id.
                            var currentUserFixedParentId = await extractFixedParentId.GetParentIdAsync(currentUserId);


                            // Board is included so that dealSearch.Board.PipelineId is loaded for
                            // the board checks below. A deal whose current board is in a different
                            // pipeline from moveToBoardDto.PipelineId is treated as not found.
                            var dealSearch = await _dbContext.Deals
                            .Include(query => query.Board).ThenInclude(query => query.Pipeline)
                            .FirstOrDefaultAsync(deal => deal.Id == moveToBoardDto.DealId
                            && deal.UserId == currentUserFixedParentId
                            && deal.Board.PipelineId == moveToBoardDto.PipelineId);

                            if (dealSearch == null)
                            {
                                   dynamicResponseType.StatusCode = 404;
                                   dynamicResponseType.Message = $"Deal with Id/Slug '{moveToBoardDto.DealId}' not found!";
                                   return dynamicResponseType;
                            }

                            // The target must share the deal's current pipeline, so a move to a
                            // board in another pipeline gets a 404 even when that board exists.
                            var targetBoardExists = await _dbContext.Boards
                            .AnyAsync(b => b.Id == moveToBoardDto.BoardId && b.PipelineId == dealSearch.Board.PipelineId);

                            if (!targetBoardExists)
                            {
                                   dynamicResponseType.StatusCode = 404;
                                   dynamicResponseType.Message = $"Board with Id '{moveToBoardDto.BoardId}' not found!";
                                   return dynamicResponseType;
                            }

                            // Despite its name, pipelineName holds the target board's name. It
                            // drives the reason rules, the log text and the success message.
                            var pipelineName = await _dbContext.Boards
                            .Where(b => b.Id == moveToBoardDto.BoardId && b.PipelineId == dealSearch.Board.PipelineId).Select(b => b.Name).FirstOrDefaultAsync();

                            //Also get Board hexacolor
                            var boardColourName = await _dbContext.Boards
                            .Where(b => b.Id == moveToBoardDto.BoardId && b.PipelineId == dealSearch.Board.PipelineId).Select(b => b.Color).FirstOrDefaultAsync();

                            //Validation for Win/Loss.
                            if (pipelineName != null && pipelineName is "Won" or "Loss" or "Retrieval")
                            {
                                   // The match above is exact. A board named "Won" with no
                                   // ReasonId gets a 409, while a board named "Won Deals" needs no
                                   // reason.
                                   if (moveToBoardDto.ReasonId == null)
                                   {
                                          dynamicResponseType.StatusCode = 409;
                                          dynamicResponseType.Message = $"Please select the reason for Stage";
                                          return dynamicResponseType;
                                   }
                            }

                            // A supplied reason and its remark are read before anything is saved,
                            // so a request with an unreadable id leaves the deal on its old board.
                            Guid reasonId = Guid.Empty, reasonRemarkId = Guid.Empty;
                            // The || short-circuits, so the remark is parsed only when the reason
                            // parses. A valid ReasonId with a null or malformed ReasonRemarkId
                            // fails TryParse and returns 400.
                            if (moveToBoardDto.ReasonId != null
                                && (!Guid.TryParse(moveToBoardDto.ReasonId, out reasonId) || !Guid.TryParse(moveToBoardDto.ReasonRemarkId, out reasonRemarkId)))
                            {
                                   dynamicResponseType.StatusCode = 400;
                                   dynamicResponseType.Message = $"Please select a valid reason and remark for Stage";
                                   return dynamicResponseType;
                            }

                            // The old BoardId must be copied to MovedFromId before it is
                            // overwritten. Reversing these two lines would make MovedFromId equal
                            // the new board.
                            dealSearch.MovedFromId = dealSearch.BoardId;
                            dealSearch.BoardId = moveToBoardDto.BoardId;
                            dealSearch.UpdatedAt = DateTime.UtcNow;
                            _dbContext.Deals.Update(dealSearch);
                            // The move is committed here, before the reason or log is written. If
                            // a later step throws, the deal stays on the new board and the catch
                            // block still returns 500.
                            await _dbContext.SaveChangesAsync();


                            // When a reason is supplied, a reason record is added and no
                            // board-move log entry is written. The log below is written only when
                            // ReasonId is null.
                            if (moveToBoardDto.ReasonId != null)
                            {
                                   // Contains is broader than the exact match above, so "Won
                                   // Deals" takes this branch. Both branches build the same reason
                                   // record from the ids parsed earlier.
                                   if (pipelineName != null && (pipelineName.Contains("Won") || pipelineName.Contains("Loss")))
                                   {
                                          var addDealReason = new AddDealReasonDto()
                                          {
                                                 DealId = dealSearch.Id,
                                                 ReasonId = reasonId,
                                                 ReasonRemarkId = reasonRemarkId
                                          };
                                          await _dealReasonRepo.AddDealReason(addDealReason);
                                          await _dbContext.SaveChangesAsync();
                                   }
                                   else
                                   {
                                          var addDealReason = new AddDealReasonDto()
                                          {
                                                 DealId = dealSearch.Id,
                                                 ReasonId = reasonId,
                                                 ReasonRemarkId = reasonRemarkId
                                          };
                                          await _dealReasonRepo.AddDealReason(addDealReason);
                                          await _dbContext.SaveChangesAsync();
                                   }
                            }
                            else
                            {
                                   // The board name is HTML-encoded because it is inserted into
                                   // markup stored as the log message.
                                   var logMessage = $"<div><div>Deal moves to board</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(pipelineName)}</div></div>";


                                   await _dealLogRepo.CreatDealLog(currentUserId, dealSearch.Id, logMessage);


                            }

                            // The message names the target board, for example "Deal moved to Won
                            // successfully!".
                            dynamicResponseType.StatusCode = 200;
                            dynamicResponseType.Message = $"Deal moved to {pipelineName} successfully!";
                            return dynamicResponseType;




                     }
                     catch (Exception ex)
                     {


                            dynamicResponseType.StatusCode = 500;
                            // The inner exception's message is preferred when there is one, since
                            // wrapping exceptions such as EF Core's update errors carry the
                            // database error there.
                            dynamicResponseType.Message = ex.InnerException?.Message ?? ex.Message;
                            return dynamicResponseType;
                     }
              }
       }
}
