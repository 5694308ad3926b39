/*
 * Copies a pipeline board into a new board inside one database transaction. It copies the board,
 * assigns the requested owners, and duplicates each selected deal together with that deal's notes,
 * attachments, products, teams, users, contacts, activities, tags, logs and reasons. Each new
 * parent row is saved before its children are added, so the generated Id exists when the child
 * rows point to it. Any exception rolls back every row written so far, writes an error log and
 * returns an internal server error response.
 */
using CsvHelper;
using CsvHelper.Configuration;
using syreren.DTO.Sales.PipelineDto.BoardDealsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.QuickFiltersDto.Request;
using syreren.DTO.Sales.PipelineDto.QuickFiltersDto.Response;
using syreren.Extensions.Entities.DealEntity;
using syreren.Extensions.Entities.JobEntity;
using syreren.Extensions.Entities.ProductEntity;
using syreren.Models;
using syreren.Shared.Files;
using syreren.Utils;
using syreren.Utils.Services.Emails;
using syreren.Utils.UploadFileValidationUtil;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    /// <summary>
    /// Returns not-found when the source board is missing, success after commit, and
    /// internal-server-error on any exception; the dto's Entities lists choose which owners and
    /// deals go to the copy.
    /// </summary>
    public async Task<ResponseTypes.ResponseType> CloneBoardAsync(CloneBoardDto dto)
    {
        // The method calls SaveChangesAsync many times to obtain generated ids; the transaction
        // makes all of those saves commit together or not at all, and `await using` disposes it on
        // every exit path, including the early not-found return, which never commits.
        await using var transaction = await _context.Database.BeginTransactionAsync();
        try
        {
            // Runs inside the try block, so an exception while loading the board also goes through
            // rollback and error logging.
            var board = await GetBoardAsync(dto.BoardId);
            if (board == null)
                return ResponseTypes.NotFoundResponse("board not found");

            // Only non-archived, non-deleted boards are counted. The new board is placed after
            // them, so three such boards give the copy Order 4.
            var boards = await _context.Boards
                .Where(x => x.IsArchived == 0 && x.IsDeleted == 0)
                .ToListAsync();

            // create new board
            var newBoard = new Board()
            {
                Name = $"{board.Name} copy",
                ModelEntityId = board.ModelEntityId,
                CreatedById = dto.CreatedById,
                CreatedAt = _activityLogRepo.GetCurrentTime(),
                Order = boards.Count + 1
            };

            // Saved alone first so that newBoard.Id is filled in before the owner and deal rows
            // reference it.
            _context.Boards.Add(newBoard);
            _ = await _context.SaveChangesAsync();

            // create board owners
            if (dto.Entities.Owners.Count > 0)
            {
                // Adds one BoardOwner per listed id with no duplicate check, so a repeated id
                // gives a repeated row. If Entities or Owners is null, the exception is caught,
                // the transaction rolls back and the caller gets a server error.
                foreach (var ownerId in dto.Entities.Owners)
                {
                    var boardOwner = new BoardOwner()
                    {
                        BoardId = newBoard.Id,
                        OwnerId = ownerId
                    };

                    _context.BoardOwners.Add(boardOwner);
                }
                // One save for all owners, which the Count check skips when the list is empty.
                _ = await _context.SaveChangesAsync();
            }

            //create board deals if any
            if (dto.Entities.Deals.Count > 0)
            {
                // Loads only deals whose ids exist in the table. Ids with no match are silently
                // skipped, and an id listed twice still matches its deal once. The query does not
                // filter by source board or by a deleted flag.
                var deals = await _context.Deals
                    .Where(x => dto.Entities.Deals.Contains(x.Id))
                    .ToListAsync();

                foreach (var deal in deals)
                {
                    // The copy gets a fresh Code built from "DCODE-" and a new security stamp,
                    // keeps the source's name, probability, value and creator, and is placed on
                    // the new board.
                    var newDeal = new Deal();
                    newDeal.Code = $"DCODE-{_activityLogRepo.GetSecurityStamp()}";
                    newDeal.Name = deal.Name;
                    newDeal.Probability = deal.Probability;
                    newDeal.Value = deal.Value;
                    newDeal.CreatedById = deal.CreatedById;
                    newDeal.CreatedAt = _activityLogRepo.GetCurrentTime();
                    newDeal.BoardId = newBoard.Id;

                    _context.Deals.Add(newDeal);
                    // Saved per deal, not once for all deals, because every child row below needs
                    // this deal's generated Id.
                    _ = await _context.SaveChangesAsync();

                    // copy notes if any
                    var notes = await GetDealNotesAsync(deal.Id);
                    // Each child block below follows the same pattern: load the source deal's
                    // rows, add copies pointing to newDeal.Id, then save once. The guard only
                    // skips a save that would write nothing.
                    if (notes.Count > 0)
                    {
                        // Notes keep their author but get the current time, not the original
                        // creation time.
                        foreach (var note in notes)
                        {
                            _context.Add(new Note()
                            {
                                Description = note.Description,
                                CreatedById = note.CreatedById,
                                DealId = newDeal.Id,
                                CreatedAt = _activityLogRepo.GetCurrentTime()
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy attachments
                    var attachments = await GetDealAttachmentsAsync(deal.Id);
                    if (attachments.Count > 0)
                    {
                        // Only the FileName is copied, so the new attachment row names the same
                        // stored file as the original. No file content is duplicated here.
                        foreach (var attachment in attachments)
                        {
                            _context.Attachments.Add(new Attachment()
                            {
                                FileName = attachment.FileName,
                                DealId = newDeal.Id,
                                CreatedAt = _activityLogRepo.GetCurrentTime()
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal product
                    var products = await GetDealProductsAsync(deal.Id);
                    if (products.Count > 0)
                    {
                        foreach (var dealProduct in products)
                        {
                            // Name, quantity and price are copied from the source product;
                            // CreatedAt is reset to now.
                            _context.DealProducts.Add(new DealProduct()
                            {
                                Name = dealProduct.Name,
                                DealId = newDeal.Id,
                                Quantity = dealProduct.Quantity,
                                Price = dealProduct.Price,
                                CreatedAt = _activityLogRepo.GetCurrentTime()
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal team
                    var teams = await GetDealTeamsAsync(deal.Id);
                    if (teams.Count > 0)
                    {
                        foreach (var team in teams)
                        {
                            // Unlike notes, team links keep the original CreatedBy and CreatedAt
                            // values.
                            _context.DealTeams.Add(new DealTeam()
                            {
                                TeamId = team.TeamId,
                                DealId = newDeal.Id,
                                TeamLeadId = team.TeamLeadId,
                                CreatedBy = team.CreatedBy,
                                CreatedAt = team.CreatedAt
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal user
                    var users = await GetDealUserAsync(deal.Id);
                    if (users.Count > 0)
                    {
                        foreach (var user in users)
                        {
                            // Only the user link is copied; CreatedAt is reset to now.
                            _context.DealUsers.Add(new DealUser()
                            {
                                DealId = newDeal.Id,
                                UserId = user.UserId,
                                CreatedAt = _activityLogRepo.GetCurrentTime()
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    // copy deal contacts
                    var contacts = await GetDealContactsAsync(deal.Id);
                    if (contacts.Count > 0)
                    {
                        foreach (var contact in contacts)
                        {
                            // Contact links keep the original CreatedAt and the stored DealName,
                            // which is the source deal's value since the copied deal has the same
                            // Name.
                            _context.ContactDeals.Add(new ContactDeal()
                            {
                                DealName = contact.DealName,
                                ContactId = contact.ContactId,
                                DealId = newDeal.Id,
                                CreatedAt = contact.CreatedAt
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal activity
                    var activities = await GetDealActivitiesAsync(deal.Id);
                    if (activities.Count > 0)
                    {
                        foreach (var activity in activities)
                        {
                            // Every copied activity starts with IsDeleted 0 and UpdatedAt null
                            // whatever the source values were, and keeps its company, type and
                            // status ids.
                            _context.Activities.Add(new Activity()
                            {
                                Name = activity.Name,
                                Description = activity.Description,
                                CreatedAt = _activityLogRepo.GetCurrentTime(),
                                UpdatedAt = null,
                                DealId = newDeal.Id,
                                CompanyId = activity.CompanyId,
                                IsDeleted = 0,
                                TypeId = activity.TypeId,
                                StatusId = activity.StatusId
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal tags
                    var tags = await GetDealTagsAsync(deal.Id);
                    if (tags.Count > 0)
                    {
                        foreach (var tag in tags)
                        {
                            // Tag links keep the original creator and CreatedAt.
                            _context.DealTags.Add(new DealTag()
                            {
                                TagId = tag.TagId,
                                DealId = newDeal.Id,
                                CreatedById = tag.CreatedById,
                                CreatedAt = tag.CreatedAt
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    //copy deal logs
                    var logs = await GetDealLogsAsync(deal.Id);
                    if (logs.Any())
                    {
                        foreach (var log in logs)
                        {
                            // Log entries keep their description and author but get the current
                            // time, so the copied history is stamped with the copy time.
                            _context.DealLogs.Add(new DealLog()
                            {
                                Description = log.Description,
                                CreatedById = log.CreatedById,
                                DealId = newDeal.Id,
                                CreatedAt = _activityLogRepo.GetCurrentTime()
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }

                    // copy deal status
                    var reasons = await GetDealStatus(deal.Id);
                    if (reasons.Any())
                    {
                        foreach (var reason in reasons)
                        {
                            // Rows come from GetDealStatus and are stored as DealReason rows with
                            // the type, description and author copied and CreatedAt reset.
                            _context.DealReasons.Add(new DealReason()
                            {
                                ReasonDescription = reason.ReasonDescription,
                                ReasonType = reason.ReasonType,
                                DealId = newDeal.Id,
                                CreatedAt = _activityLogRepo.GetCurrentTime(),
                                CreatedById = reason.CreatedById
                            });
                        }
                        _ = await _context.SaveChangesAsync();
                    }
                }
            }

            // Commits only after every deal and all of its children are saved; a failure in any
            // deal undoes the whole copy, including the new board and owners.
            await transaction.CommitAsync();

            return ResponseTypes.SuccessResponse();
        }
        catch (Exception ex)
        {
            // Rolls back all saves made in this call before logging.
            await transaction.RollbackAsync();
            // The logged FileName and Type are fixed strings, and only the exception message is
            // stored.
            var errorModel = new ErrorModel
            {
                Type = "Create Board copy",
                Message = ex.Message,
                FileName = "PipelineRepo.cs"
            };
            _ = await _activityLogRepo.CreateErrorLog(errorModel);
            // The caller gets a generic server error; the exception details go only to the error
            // log.
            return ResponseTypes.InternalServerErrorResponse();
        }
    }
}
