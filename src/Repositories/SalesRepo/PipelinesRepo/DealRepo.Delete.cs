/*
 * Deletes one deal and every record tied to it inside a single database transaction, limited to
 * deals owned by the requesting user's parent account. The requesting user id comes from the JWT
 * and is resolved to a parent id, which scopes the lookup. The deal is loaded with its related
 * collections in one query, each non-empty collection is marked for removal, then the deal itself,
 * and one save plus commit applies it all. Any exception rolls the transaction back and is
 * returned as a 500 response rather than rethrown.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Sales.ProductDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Extensions;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Update;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.SendMail;
using Microsoft.Kiota.Abstractions;
using Newtonsoft.Json;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        /// <summary>
        /// Returns 200 on success, 404 when no matching deal exists for this owner, and 500 with
        /// the error text on any failure.
        /// </summary>
        public async Task<DynamicResponseType<DeleteDealResponseType>> DeleteDealAsync(Guid dealId)
        {
            // The transaction is disposed at the end of the method; on the 404 path it is never
            // committed, so disposal discards it, though nothing has been changed by then.
            await using var transaction = await this._context.Database.BeginTransactionAsync();
            try
            {
                // --- 1. Get the parentId of the currently requesting user ---
                var requestingUserId = this._jwtToken.ExtractUserId();
                // The lookup below compares the deal's UserId to this parent id, so users under
                // the same parent share access to the same deals.
                var parentIdResolver = new ExtractParentId(this._context);
                var parentId = await parentIdResolver.GetParentIdAsync(requestingUserId);

                // --- 2. Fetch the Deal with all its related data ---
                var deal = await this._context.Deals
                    .Include(d => d.Notes)
                    .Include(d => d.Attachments)
                    .Include(d => d.DealProducts)
                    .Include(d => d.DealTeams)
                    .Include(d => d.DealUsers)
                    .Include(d => d.ContactDeals)
                    .Include(d => d.Activities).ThenInclude(a => a.ActivityTasks)
                    .Include(d => d.DealCustomFields)
                    .Include(d => d.DealTags)
                    .Include(d => d.DealLogs)
                    .Include(d => d.EmailMessages)
                    .AsSingleQuery()
                    .FirstOrDefaultAsync(deal => deal.Id == dealId && deal.UserId == parentId);

                // Also reached when the id exists but belongs to a different parent account, so
                // both cases give the same 404.
                if (deal == null)
                {
                    return new DynamicResponseType<DeleteDealResponseType>
                    {
                        StatusCode = 404,
                        Message = $"Deal with ID '{dealId}' not found!"
                    };
                }

                // --- 3. Remove the related entities from their respective DbSets ---
                // It's crucial to remove entities from the context directly, not from the navigation collections (deal.Notes.Clear()).
                // This tells the DbContext which entities are being deleted.
                if (deal.Notes.Any())
                {
                    this._context.Notes.RemoveRange(deal.Notes);
                }

                if (deal.Attachments.Any())
                {
                    this._context.Attachments.RemoveRange(deal.Attachments);
                }

                if (deal.DealProducts.Any())
                {
                    this._context.DealProducts.RemoveRange(deal.DealProducts);
                }

                if (deal.DealTeams.Any())
                {
                    this._context.DealTeams.RemoveRange(deal.DealTeams);
                }

                if (deal.DealUsers.Any())
                {
                    this._context.DealUsers.RemoveRange(deal.DealUsers);
                }

                if (deal.ContactDeals.Any())
                {
                    this._context.ContactDeals.RemoveRange(deal.ContactDeals);
                }

                if (deal.Activities.Any())
                {
                    // Tasks hang off activities rather than the deal, so they are flattened across
                    // every loaded activity; for example, two activities with 3 and 0 tasks give a
                    // list of 3.
                    var allActivityTasks = deal.Activities.SelectMany(a => a.ActivityTasks).ToList();
                    if (allActivityTasks.Any())
                    {
                        this._context.ActivityTasks.RemoveRange(allActivityTasks);
                    }
                    this._context.Activities.RemoveRange(deal.Activities);
                }

                if (deal.DealCustomFields.Any())
                {
                    this._context.DealCustomFields.RemoveRange(deal.DealCustomFields);
                }

                if (deal.DealTags.Any())
                {
                    this._context.DealTags.RemoveRange(deal.DealTags);
                }
                
                if (deal.DealLogs.Any())
                {
                    this._context.DealLogs.RemoveRange(deal.DealLogs);
                }

                if (deal.EmailMessages.Any())
                {
                    this._context.EmailMessages.RemoveRange(deal.EmailMessages);
                }

                // --- 4. Remove the deal itself and save changes ---
                this._context.Deals.Remove(deal);
                // All the removals marked above are sent in this one call, and a failure in any of
                // them throws into the catch block.
                await this._context.SaveChangesAsync();
                // Reached only after the save succeeds, so a failed save never leaves the
                // deletions committed.
                await transaction.CommitAsync();

                return new DynamicResponseType<DeleteDealResponseType>
                {
                    StatusCode = 200,
                    Message = "Deal deleted successfully!"
                };
            }
            catch (Exception ex)
            {
                // Undoes whatever the failed save managed to write, keeping the deal and its
                // related records intact together.
                await transaction.RollbackAsync();
                // The inner exception is preferred because EF Core wraps database errors in
                // DbUpdateException, whose own message is generic.
                return new DynamicResponseType<DeleteDealResponseType>
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };
            }
        }


    }
}
