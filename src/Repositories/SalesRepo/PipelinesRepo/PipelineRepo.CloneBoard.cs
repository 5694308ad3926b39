/*
 * Clones a board into the same pipeline, placing the copy right after the source, and can also
 * copy chosen deals from the source board along with their related rows. Everything runs in one
 * database transaction. Later boards' indexes are shifted up, the new board is saved to obtain its
 * Id, and each selected deal is then copied. Each deal's child rows (notes, attachments, products,
 * teams, users, contacts, activities, tags, logs, reasons) are read by the original deal Id and
 * re-inserted against the copy's Id. A missing board gives 404, any caught exception rolls back
 * and gives 500, and success commits and gives 200.
 */
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using AutoMapper;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.Models;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// Reports its outcome through the returned ResponseType's StatusCode and Message instead
        /// of throwing. Exceptions inside the try are turned into a 500 response. Starting the
        /// transaction comes before the try, so an exception from that call is not caught here.
        /// </summary>
        public async Task<ResponseType> CloneBoard(CloneBoardDto dto)
        {
            ResponseType res = new();
            // Each SaveChangesAsync below writes inside this transaction, so generated Ids are
            // available at once. Nothing becomes permanent until the commit at the end, which
            // makes the index shift, the board insert and all the copies succeed or fail together.
            var _transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                // Deals are eagerly loaded only so that board.Deals.Any() can be checked later.
                // The deals that are actually copied are fetched again with the dealIds filter.
                var board = await _context.Boards.Include(b => b.Deals).FirstOrDefaultAsync(x => x.Id == dto.boardId);
                if (board == null)
                {
                    // Nothing has been written yet, but the rollback still ends the transaction
                    // cleanly. The finally block disposes it after this return.
                    await _transaction.RollbackAsync();
                    res.StatusCode = 404;
                    res.Message = "board not found.";
                    return res;
                }

                // Example: if the source has Index 3, the clone gets 4. Boards in the pipeline at
                // 4 and 5 move to 5 and 6, which leaves 4 free. The source itself is not shifted
                // because 3 is below 4.
                var cloneBoardIndex = board.Index + 1;
                // Restricted to the source board's pipeline. There is no IsDeleted filter, so
                // soft-deleted boards at or after the slot are shifted too.
                var nextBoards = await _context.Boards.Where(b => b.PipelineId == board.PipelineId && b.Index >= cloneBoardIndex).ToListAsync();

                foreach (var b in nextBoards)
                {
                    b.Index = b.Index + 1;
                }
                // The shifted indexes are written before the clone is added, so two boards never
                // share the new index in the database.
                await _context.SaveChangesAsync();

                var name = await GetBoardCloneName(board.Name, board.PipelineId);
                // Only Color, BoardType and PipelineId are taken from the source. The clone starts
                // with no deals, and those are added below only when requested.
                Board cloneBoard = new Board()
                {
                    Index = cloneBoardIndex,
                    Name = name,
                    IsDeleted = false,
                    Color = board.Color,
                    BoardType = board.BoardType,
                    PipelineId = board.PipelineId,
                };

                _context.Boards.Add(cloneBoard);
                // Saving here generates cloneBoard.Id, which every copied deal needs for its
                // BoardId.
                await _context.SaveChangesAsync();

                // A null dealIds, or a source board with no deals, leaves the clone empty. An
                // empty dealIds list makes the query below match nothing.
                if (dto.dealIds != null && board.Deals.Any())
                {
                    // Only ids that belong to the source board are copied. Unknown ids and ids
                    // from other boards are ignored, and a repeated id still yields one copy. With
                    // no IsDeleted filter, a listed soft-deleted deal is copied and its copy is
                    // marked not deleted.
                    var deals = await _context.Deals.Where(x => x.BoardId == board.Id && dto.dealIds.Contains(x.Id)).ToListAsync();
                    foreach (var deal in deals)
                    {
                        // The copy keeps the original Index, so the order is preserved but gaps
                        // remain. For example, copying deals at 0 and 2 gives copies at 0 and 2.
                        Deal cloneDeal = new()
                        {
                            Name = deal.Name,
                            BoardId = cloneBoard.Id,
                            UserId = deal.UserId,
                            Amount = deal.Amount,
                            Description = deal.Description,
                            IsDeleted = false,
                            ClosingDate = deal.ClosingDate,
                            Index = deal.Index,
                            DealTypeId = deal.DealTypeId,
                        };

                        _context.Deals.Add(cloneDeal);
                        // Saved one deal at a time so cloneDeal.Id exists before any child rows
                        // point to it.
                        await _context.SaveChangesAsync();

                        // Each child group below follows the same pattern: query by the original
                        // deal.Id, add one copy per row pointing at cloneDeal.Id, then save once
                        // for the group. The save is skipped when the group is empty.
                        var notes = await _context.Notes.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (notes.Any())
                        {
                            foreach (var note in notes)
                            {
                                var cloneNote = new Note
                                {
                                    UserId = note.UserId,
                                    DealId = cloneDeal.Id,
                                    ContactId = note.ContactId,
                                    OrganizationId = note.OrganizationId,
                                    ActivityId = note.ActivityId,
                                    Notes = note.Notes
                                };
                                _context.Notes.Add(cloneNote);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // FilePath is copied as is, so the original and the copy reference the
                        // same stored file. No file content is duplicated.
                        var attachments = await _context.Attachments.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (attachments.Any())
                        {
                            foreach (var attachment in attachments)
                            {
                                var cloneAttachment = new Attachment
                                {
                                    UserId = attachment.UserId,
                                    DealId = cloneDeal.Id,
                                    ContactId = attachment.ContactId,
                                    OrganizationId = attachment.OrganizationId,
                                    ActivityId = attachment.ActivityId,
                                    FileName = attachment.FileName,
                                    FilePath = attachment.FilePath,
                                    FileSize = attachment.FileSize,
                                    Description = attachment.Description,
                                    Extension = attachment.Extension
                                };
                                _context.Attachments.Add(cloneAttachment);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Price, Discount and Quantity are copied unchanged from each product line
                        // of the original deal.
                        var dealProducts = await _context.DealProducts.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealProducts.Any())
                        {
                            foreach (var dealProduct in dealProducts)
                            {
                                var clonedDealProduct = new DealProduct
                                {
                                    DealId = cloneDeal.Id,
                                    ProductId = dealProduct.ProductId,
                                    Price = dealProduct.Price,
                                    Discount = dealProduct.Discount,
                                    Quantity = dealProduct.Quantity,
                                };
                                _context.DealProducts.Add(clonedDealProduct);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Team links are copied as plain pairs of the new deal Id and the same
                        // TeamId.
                        var dealTeams = await _context.DealTeams.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealTeams.Any())
                        {
                            foreach (var dealTeam in dealTeams)
                            {
                                var clonedDealTeam = new DealTeam
                                {
                                    DealId = cloneDeal.Id,
                                    TeamId = dealTeam.TeamId
                                };
                                _context.DealTeams.Add(clonedDealTeam);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // User links are copied the same way, keeping each original UserId.
                        var dealUsers = await _context.DealUsers.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealUsers.Any())
                        {
                            foreach (var dealUser in dealUsers)
                            {
                                var clonedDealUser = new DealUser
                                {
                                    DealId = cloneDeal.Id,
                                    UserId = dealUser.UserId
                                };
                                _context.DealUsers.Add(clonedDealUser);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Contact links are copied, so the copy is attached to the same contacts
                        // as the original.
                        var contactDeals = await _context.ContactDeals.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (contactDeals.Any())
                        {
                            foreach (var contactDeal in contactDeals)
                            {
                                var clonedContactDeal = new ContactDeal
                                {
                                    DealId = cloneDeal.Id,
                                    ContactId = contactDeal.ContactId
                                };
                                _context.ContactDeals.Add(clonedContactDeal);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Unlike deals, activities keep their source IsDeleted value, so
                        // soft-deleted activities are copied and stay deleted.
                        var activities = await _context.Activities.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (activities.Any())
                        {
                            foreach (var activity in activities)
                            {
                                var cloneActivity = new Activity
                                {
                                    DealId = cloneDeal.Id,
                                    GroupId = activity.GroupId,
                                    Date = activity.Date,
                                    StartTime = activity.StartTime,
                                    EndTime = activity.EndTime,
                                    Name = activity.Name,
                                    RepeatType = activity.RepeatType,
                                    RepeatUntil = activity.RepeatUntil,
                                    ReminderType = activity.ReminderType,
                                    ReminderTime = activity.ReminderTime,
                                    Description = activity.Description,
                                    Priority = activity.Priority,
                                    ExpectedOutcome = activity.ExpectedOutcome,
                                    ActualOutcome = activity.ActualOutcome,
                                    IsDeleted = activity.IsDeleted,
                                    UserId = activity.UserId,
                                    ActivityStatusId = activity.ActivityStatusId,
                                    ActivityTypeId = activity.ActivityTypeId
                                };
                                _context.Activities.Add(cloneActivity);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Tag links are copied with the same TagId.
                        var dealTags = await _context.DealTags.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealTags.Any())
                        {
                            foreach (var dealTag in dealTags)
                            {
                                var clonedDealTag = new DealTag
                                {
                                    DealId = cloneDeal.Id,
                                    TagId = dealTag.TagId
                                };
                                _context.DealTags.Add(clonedDealTag);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Log entries are copied with their original Text and UserId under the new
                        // deal.
                        var dealLogs = await _context.DealLogs.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealLogs.Any())
                        {
                            foreach (var log in dealLogs)
                            {
                                var clonedLog = new DealLog()
                                {
                                    DealId = cloneDeal.Id,
                                    Text = log.Text,
                                    UserId = log.UserId
                                };
                                _context.DealLogs.Add(clonedLog);
                            }
                            await _context.SaveChangesAsync();
                        }

                        // Reason links are copied with the same ReasonId.
                        var dealReasons = await _context.DealReasons.Where(x => x.DealId == deal.Id).ToListAsync();
                        if (dealReasons.Any())
                        {
                            foreach (var dealReason in dealReasons)
                            {
                                var clonedDealReason = new DealReason
                                {
                                    DealId = cloneDeal.Id,
                                    ReasonId = dealReason.ReasonId
                                };
                                _context.DealReasons.Add(clonedDealReason);
                            }
                            await _context.SaveChangesAsync();
                        }
                    }
                }

                // Reached only after every selected deal and all its child groups have been saved.
                // This is the point where all of that work becomes permanent.
                await _transaction.CommitAsync();
                res.StatusCode = 200;
                res.Message = "board cloned successfully.";
                return res;
            }
            catch (Exception ex)
            {
                // Undoes the index shift and every insert made so far. The message uses the inner
                // exception when there is one, which exposes the underlying database error wrapped
                // by the EF Core exception.
                await _transaction.RollbackAsync();
                res.StatusCode = 500;
                res.Message = ex.InnerException?.Message ?? ex.Message;
                return res;
            }
            finally
            {
                // Runs after every return path, including the 404 and 500 responses.
                await _transaction.DisposeAsync();
            }
        }
    }
}
