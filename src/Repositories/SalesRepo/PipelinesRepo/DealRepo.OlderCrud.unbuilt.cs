using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.Utils;
using System.Globalization;
using System.Text.RegularExpressions;
using syreren.Utils.ResponseTypes;
using syreren.Models;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Response;
using syreren.Constants;
using syreren.Utils.StaticData.PermissionGroup;
using System.Linq;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Utils.TokenClaims;
using syreren.Mappers;
using syreren.Utils.ResponseTypes.ServiceResponses;
using static syreren.Constants.EntityFieldNames.DealFields;
using syreren.Utils.Image.ImageToCloud;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.Utils.Helper;
using syreren.Utils.Enums;
using syreren.DTO.Shared;
using syreren.DTO.Global.ImageResponseDto;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Global.Responses.ListResponses;
using syreren.DTO.Sales.PipelineDto.DealTag;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        public async Task<DynamicResponseType<DeleteDealResponseType>> MoveToBoard(MoveToBoardDto moveToBoardDto)
        {
            Guid currentUserId = _jwtToken.ExtractUserId();

            return await _db.Pipelines
                .Where(p => p.UserId == currentUserId && p.IsDefault == true)
                .Select(p => p.Id)
                .FirstOrDefaultAsync()
                is Guid defaultPipelineId
                    ? await _db.Boards
                        .Where(b => b.Id == moveToBoardDto.BoardId && b.PipelineId == defaultPipelineId)
                        .FirstOrDefaultAsync() is Board
                        ? await _db.Deals.Where(d => d.UserId == currentUserId && d.Id == moveToBoardDto.DealId)
                            .Include(d => d.Pipelines).ThenInclude(p => p.Board).FirstOrDefaultAsync()
                            is Deal deal
                            ? await _db.PipelineDeals.Where(pd => pd.DealId == deal.Id).Include(pd => pd.Pipeline).ThenInclude(p => p.Board).FirstOrDefaultAsync()
                                is PipelineDeal pipelineDeal
                                ? await _db.Boards
                                    .Where(b => b.Id == moveToBoardDto.BoardId && b.PipelineId == pipelineDeal.PipelineId)
                                    .FirstOrDefaultAsync()
                                        is Board board
                                        ? await _db.BoardOrders
                                            .Where(bo => bo.BoardId == pipelineDeal.BoardId && bo.DealId == moveToBoardDto.DealId)
                                            .FirstOrDefaultAsync()
                                                is BoardOrder boardOrder
                                                ? await _db.BoardOrders
                                                   .Where(bo => bo.BoardId == pipelineDeal.Pipeline.Board.Id && bo.DealId == deal.Id)
                                                   .FirstOrDefaultAsync()
                                                        is BoardOrder existingBoardOrder
                                                        ? await (async Task<DynamicResponseType<DeleteDealResponseType>> () =>
                                                        {
                                                            _db.BoardOrders.Remove(existingBoardOrder);

                                                            pipelineDeal.BoardId = board.Id;

                                                            pipelineDeal.Status = board.Status;

                                                            _db.PipelineDeals.Update(pipelineDeal);

                                                            await _db.SaveChangesAsync();

                                                            return new DynamicResponseType<DeleteDealResponseType>
                                                            {
                                                                StatusCode = SyreRenConstants.Status200Success,
                                                                Message = string.Format(SyreRenConstants.ItemMovedToBoard)
                                                            };
                                                        })()
                                                        : await _db.BoardOrders
                                                            .Where(bo => bo.BoardId == board.Id && bo.Position > moveToBoardDto.Position)
                                                            .ExecuteUpdateAsync(ub => ub.SetProperty(b => b.Position, b => b.Position + 1))
                                                            is int directNextRowsAffected
                                                            ? await (async Task<DynamicResponseType<DeleteDealResponseType>> () =>
                                                            {
                                                                _db.BoardOrders.Remove(boardOrder);

                                                                _db.BoardOrders.Add(new BoardOrder
                                                                {
                                                                    Position = moveToBoardDto.Position,
                                                                    BoardId = board.Id,
                                                                    DealId = deal.Id
                                                                });

                                                                pipelineDeal.BoardId = board.Id;

                                                                pipelineDeal.Status = board.Status;

                                                                _db.PipelineDeals.Update(pipelineDeal);

                                                                await _db.SaveChangesAsync();

                                                                return new DynamicResponseType<DeleteDealResponseType>
                                                                {
                                                                    StatusCode = SyreRenConstants.Status200Success,
                                                                    Message = string.Format(SyreRenConstants.ItemMovedToBoard)
                                                                };
                                                            })()
                                                            : await _db.BoardOrders
                                                                .Where(bo => bo.BoardId == pipelineDeal.Pipeline.Board.Id && bo.Position > boardOrder.Position)
                                                                .ExecuteUpdateAsync(ub => ub.SetProperty(b => b.Position, b => b.Position - 1))
                                                                is int previousNextRowsAffected
                                                                ? await (async Task<DynamicResponseType<DeleteDealResponseType>> () =>
                                                                {
                                                                    _db.BoardOrders.Remove(boardOrder);

                                                                    _db.BoardOrders.Add(new BoardOrder
                                                                    {
                                                                        Position = moveToBoardDto.Position,
                                                                        BoardId = board.Id,
                                                                        DealId = deal.Id
                                                                    });

                                                                    pipelineDeal.BoardId = board.Id;

                                                                    pipelineDeal.Status = board.Status;

                                                                    _db.PipelineDeals.Update(pipelineDeal);

                                                                    await _db.SaveChangesAsync();

                                                                    return new DynamicResponseType<DeleteDealResponseType>
                                                                    {
                                                                        StatusCode = SyreRenConstants.Status200Success,
                                                                        Message = string.Format(SyreRenConstants.ItemMovedToBoard)
                                                                    };
                                                                })()
                                                                : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                                                : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                                        : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                                    : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                                : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                    : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) }
                : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemMovedToBoardStatus, SyreRenConstants.ItemFailedToPatchTitle, SyreRenConstants.ItemFailedToPatchMessage) };
        }

        public async Task<object> CreateDeal(CreateDealRequestDto dealDto)
        {
            try
            {
                #region Define ContactDeals Entity.

                Guid currentUserId = _jwtToken.ExtractUserId();
                Guid parentId = _jwtToken.ExtractParentId();

                // Create the deal entity
                var deal = new Deal
                {
                    UserId = currentUserId,
                    Title = dealDto.Title,
                    ClosingDate = dealDto.ClosingDate,
                    SuccessProbability = dealDto.SuccessProbability,
                    WillUseTms = dealDto.WillUseTms,
                    ProductId = dealDto.ProductId,
                };
                _db.Deals.Add(deal);


                if (dealDto.ContactIds != null)
                {
                    foreach (var contactId in dealDto.ContactIds)
                    {
                        var contactDeal = new ContactDeal
                        {
                            DealId = deal.Id,
                            ContactId = contactId
                        };
                        _db.ContactDeals.Add(contactDeal);
                    }
                }

                #endregion

                #region Add DealUsers Or DealTeams Entity of the specific deal.

                if (dealDto.TeamIds != null && dealDto.TeamIds.Any())
                {
                    // getting input team ids
                    var teamIds = dealDto.TeamIds.ToList();

                    foreach (var teamId in teamIds)
                    {
                        var dealTeam = new DealTeam
                        {
                            DealId = deal.Id,
                            TeamId = teamId
                        };
                        _db.DealTeams.Add(dealTeam);
                    }

                    await _db.SaveChangesAsync();
                }
                else if (dealDto.UserIds != null && dealDto.UserIds.Any())
                {
                    // Getting input user ids
                    var inputUserIds = dealDto.UserIds.ToList();

                    // Add DealUser model
                    foreach (var inputUserId in inputUserIds)
                    {
                        var dealUser = new DealUser
                        {
                            DealId = deal.Id,
                            UserId = inputUserId
                        };
                        _db.DealUsers.Add(dealUser);
                    }
                    await _db.SaveChangesAsync();
                }
                else
                {
                    var dealUser = new DealUser
                    {
                        DealId = deal.Id,
                        UserId = currentUserId
                    };
                    _db.DealUsers.Add(dealUser);
                    await _db.SaveChangesAsync();
                }
                #endregion

                #region Add CompanyName

                // Process using CompanyName
                var result = await ProcessCompanyName(dealDto.CompanyName, parentId, currentUserId);
                if (!result.Successful)
                {
                    return Results.Json(result.Error, statusCode: result.Error?.StatusCode);
                }
                var dealCompany = new DealCompany
                {
                    CompanyId = result.Data!.Id,
                    DealId = deal.Id
                };
                _db.DealCompanies.Add(dealCompany);
                #endregion

                #region Add TagsToDeal.

                await AddTagsToDeal(dealDto.Tag?.ListOfTags!, deal.Id, parentId);

                #endregion

                #region Get BoardId, PipelineId, BoardOrder Position And Update accordingly, also add activity
                // Get BoardId, PipelineId, BoardOrder Position And Update accordingly, also add activity
                var data = await _db.Boards
                    .Where(b => b.Id == dealDto.BoardId)
                    .Include(b => b.Pipeline)
                    .Select(b => new
                    {
                        PipelineId = b.PipelineId,
                        Status = b.Status,
                        ProbabilityPercentage = b.ProbabilityPercentage,
                        PipelineName = b.Pipeline.Name
                    })
                    .FirstOrDefaultAsync();
                if (data is null)
                {
                    return Results.Json(new BadRequestResponseType(SyreRenConstants.Status400BadRequest, "", new() { "Board not found." }), statusCode: SyreRenConstants.Status400BadRequest);
                }

                // Access the PipelineId
                var pipelineId = data.PipelineId;
                _db.PipelineDeals.Add(new PipelineDeal()
                {

                    BoardId = dealDto.BoardId,
                    DealId = deal.Id,
                    PipelineId = pipelineId,
                    Status = data.Status,
                });
                deal.Status = data.Status;
                // update board order table
                // check if BoardId is present or not, if present it will return max position, if not command it
                var boardOrder = await _db.BoardOrders.Where(x => x.BoardId == dealDto.BoardId).OrderByDescending(p => p.Position).FirstOrDefaultAsync();
                if (boardOrder is not null)
                {
                    _db.BoardOrders.Add(new BoardOrder()
                    {
                        BoardId = dealDto.BoardId,
                        DealId = deal.Id,
                        Position = boardOrder.Position + 1
                    });
                }
                else
                {
                    _db.BoardOrders.Add(new BoardOrder()
                    {
                        BoardId = dealDto.BoardId,
                        DealId = deal.Id,
                        Position = 1
                    });
                }
                await _db.SaveChangesAsync();
                #endregion

                #region Calculate Deal Prediction Value
                // Ensure Board exists
                var board = await _db.Boards
                    .Where(b => b.Id == dealDto.BoardId)
                    .FirstOrDefaultAsync();

                if (board == null)
                {
                    return Results.Json(new BadRequestResponseType(SyreRenConstants.Status400BadRequest, "", new() { "Board not found." }), statusCode: SyreRenConstants.Status400BadRequest);
                }

                // Retrieve probabilities in a single query
                var boardProbabilities = await _db.Boards
                    .Where(b => b.PipelineId == board.PipelineId)
                    .Select(b => new { b.Status, b.ProbabilityPercentage })
                    .ToDictionaryAsync(b => b.Status, b => b.ProbabilityPercentage);

                // Calculate the expected closing value

                decimal dealValue = Math.Max(deal.Value ?? 0, 0m); // Ensure non-negative
                decimal maxProbability = boardProbabilities.Values.Max();
                decimal additionalProbability = maxProbability + 10;

                boardProbabilities.TryAdd(SyreRenConstants.DealOpenStatusName, additionalProbability);
                boardProbabilities.TryAdd(SyreRenConstants.DealLostStatusName, additionalProbability + 10);
                boardProbabilities.TryAdd(SyreRenConstants.DealClosedStatusName, additionalProbability + 20);

                // Handle dealStatus mismatch
                if (!board.Status.Equals(data.Status, StringComparison.OrdinalIgnoreCase))
                {
                    dealValue = 0; // Reset deal value if statuses do not match
                }

                // Compute probability-based deal value
                decimal computedDealValue = boardProbabilities.TryGetValue(data.Status, out decimal probability) && probability < 100
                    ? dealValue * (probability / 100)
                    : dealValue;

                // Ensure monetary precision
                var currentMonetaryTableDefinitionHelpers = new CurrentMonetaryTableDefinitionHelpers();
                int currencyRoundupDecimal = await _db.Organizations
                    .Where(organization => organization.CreatedBy == parentId)
                    .Select(organization => organization.Currency)
                    .FirstOrDefaultAsync() is string currency ? currentMonetaryTableDefinitionHelpers.RoundUpPreference(currency) : SyreRenConstants.DefaultMonetaryAmountRoundingPrecision;

                computedDealValue = Math.Round(computedDealValue, currencyRoundupDecimal);
                deal.ExpectedCloseValue = computedDealValue;
                #endregion

                #region add activity
                var activity = new Activity()
                {
                    UserId = currentUserId,
                    ActivityTypeId = new Guid(SyreRenConstants.ActivityTypeForChangePipelineId),
                    Notes = $"changed the pipeline to '{data.PipelineName}' and board to '{board.Title}' for the deal '{deal.Title}'",
                    CreateAt = DateTime.UtcNow,
                    DealId = deal.Id
                };
                _db.Activities.Add(activity);
                #endregion

                #region Add Empty Row's
                if (dealDto.CustomFields is null)
                {
                    var customfieldOrganization = new List<CustomFieldsOrganizationResponseDto>();
                    var cfo = await _db.CustomFieldDeals
                                        .Where(cfo => cfo.CreatedBy == parentId)
                                        .Select(cf => new { cf.FieldName, cf.Id, cf.FieldTypeId, cf.DropDownValue })
                                        .ToListAsync();


                    if (cfo == null || !cfo.Any())
                    {
                        // Create a default custom field row if no custom fields exist
                        customfieldOrganization.Add(new CustomFieldsOrganizationResponseDto
                        {
                            FieldName = SyreRenConstants.DefaultCustomFields.Title,
                            FieldValue = string.Empty,
                            Values = null,
                            FieldId = new Guid("C5994D98-1166-4BE1-9FA0-0C82513D0FE5"),
                            FieldTypeId = 1

                        });
                    }
                    else
                    {
                        customfieldOrganization = cfo
                                    .Select(cf => new CustomFieldsOrganizationResponseDto
                                    {
                                        FieldName = cf.FieldName,
                                        FieldValue = string.Empty,
                                        FieldId = cf.Id,
                                        FieldTypeId = (int)cf.FieldTypeId,
                                        Values = !cf.DropDownValue.IsNullOrEmpty()
                                        ? CreateCurrentHelper.Deserialize(cf.DropDownValue!)
                                        : null
                                    })
                                    .ToList();
                    }
                    foreach (var item in customfieldOrganization)
                    {
                        _db.DealCustomFieldValues.Add(new DealCustomFieldValue
                        {
                            DealId = deal.Id,
                            FieldId = item.FieldId,
                            FieldValue = item.FieldValue
                        });
                    }
                }
                #endregion

                #region Update CustomField Values
                if (dealDto.CustomFields != null)
                {

                    foreach (var customFieldDto in dealDto.CustomFields!)
                    {
                        var cfo = await _db.CustomFieldDeals
                                    .FirstOrDefaultAsync(cfo => cfo.Id == customFieldDto.key);
                        if (cfo == null)
                        {
                            continue;
                        }
                        _db.DealCustomFieldValues.Add(new DealCustomFieldValue
                        {
                            DealId = deal.Id,
                            FieldId = cfo.Id,
                            FieldValue = customFieldDto.value
                        });
                    }
                }
                #endregion

                #region Save Deal.
                await _db.SaveChangesAsync();

                #endregion

                #region Return Response
                return Results.Ok(new { SyreRenConstants.Status200Success, SyreRenConstants.DealsAddedSuccessfully });
                #endregion
            }
            catch (Exception ex)
            {
                return Results.Json(new { SyreRenConstants.Status500InternalServerError, ex.Message }, statusCode: SyreRenConstants.Status500InternalServerError);
            }
        }

        public async Task<object> UpdateDeal(Guid dealId, UpdateDealRequestDto dealDto)
        {
            try
            {
                Guid currentUserId = _jwtToken.ExtractUserId();
                Guid parentId = _jwtToken.ExtractParentId();

                #region Update components
                // Update Deal Properties
                var existingDeal = await _db.Deals.Where(p => p.Id == dealId && (p.UserId == parentId || p.User.ParentId == parentId)).FirstOrDefaultAsync();
                if (existingDeal == null)
                {
                    return Results.Json(new BadRequestResponseType(SyreRenConstants.Status400BadRequest, "", new() { "Given deal id is not valid." }), statusCode: SyreRenConstants.Status400BadRequest);
                }
                // Update properties if provided in the request DTO
                existingDeal.Title = dealDto.DealTitle ?? existingDeal.Title;
                existingDeal.ClosingDate = dealDto.ClosingDate ?? existingDeal.ClosingDate;
                existingDeal.SuccessProbability = dealDto.SuccessProbability ?? existingDeal.SuccessProbability;
                existingDeal.WillUseTms = dealDto.WillUseTms ?? existingDeal.WillUseTms;
                existingDeal.ProductId = dealDto.ProductId ?? existingDeal.ProductId;

                // Update tags
                await UpdateTagsToDeal(dealDto.Tag?.ListOfTags!, existingDeal.Id, parentId);




                // Update Deal Companies
                if (!string.IsNullOrEmpty(dealDto.CompanyName))
                {
                    // Process using CompanyName
                    var result = await ProcessCompanyName(dealDto.CompanyName, parentId, currentUserId);
                    if (!result.Successful)
                    {
                        return Results.Json(result.Error, statusCode: result.Error?.StatusCode);
                    }

                    _db.DealCompanies.RemoveRange(await _db.DealCompanies.Where(x => x.DealId == existingDeal.Id).ToListAsync());
                    var dealCompany = new DealCompany
                    {
                        CompanyId = result.Data!.Id,
                        DealId = existingDeal.Id
                    };
                    _db.DealCompanies.Add(dealCompany);

                }

                // Update Deal Contacts
                if (dealDto.ContactIds != null)
                {
                    await UpdateDealContacts(existingDeal.Id, dealDto.ContactIds);
                }

                // Update Deal Teams and Users
                if (dealDto.TeamIds != null || dealDto.UserIds != null)
                {
                    await UpdateDealTeamsAndUsers(existingDeal.Id, dealDto.TeamIds, dealDto.UserIds);
                }
                if (dealDto.CustomFields != null)
                {
                    foreach (var customFieldDto in dealDto.CustomFields)
                    {
                        var cfo = await _db.CustomFieldDeals
                                    .FirstOrDefaultAsync(cfo => cfo.Id == customFieldDto.key);
                        if (cfo == null)
                        {
                            continue;
                        }
                        var existCustomField = await _db.DealCustomFieldValues
                                        .Where(p => p.DealId == existingDeal.Id && p.FieldId == cfo.Id)
                                        .FirstOrDefaultAsync();
                        if (existCustomField == null)
                        {
                            continue;
                        }
                        existCustomField.FieldValue = customFieldDto.value!;
                        _db.DealCustomFieldValues.Update(existCustomField);
                    }
                }
                #endregion
                await _db.SaveChangesAsync();
                #region Return response
                return new
                {
                    SyreRenConstants.Status200Success,
                    message = SyreRenConstants.DealUpdateSuccessfully,
                    existingDeal,
                    SyreRenConstants.DealHistoriesMessage
                };
                #endregion
            }
            catch (Exception ex)
            {
                return Results.Json(new { SyreRenConstants.Status500InternalServerError, ex.Message }, statusCode: SyreRenConstants.Status500InternalServerError);
            }
        }

        public async Task<DynamicResponseType<UpdateDealPositionResponse>> UpdateDealPosition(Guid pipelineId, UpdateDealPositionRequestDto updateDealPositionRequestDto)
        {


            var pipelineDeals = await _db.PipelineDeals
                .Where(pd => pd.PipelineId == pipelineId &&
                             updateDealPositionRequestDto.DealIds.Contains(pd.DealId) &&
                             (pd.BoardId == updateDealPositionRequestDto.TargetBoardId ||
                              pd.BoardId == updateDealPositionRequestDto.SourceBoardId))
                .Take(updateDealPositionRequestDto.DealIds.Count)
                .ToListAsync();

            if (pipelineDeals is null)
            {
                return new DynamicResponseType<UpdateDealPositionResponse>
                {
                    StatusCode = SyreRenConstants.Status404NotFound,
                    Message = SyreRenConstants.DealStageFetchFailed,
                };
            }

            var boardStatuses = await _db.Boards
                .Where(b => b.PipelineId == pipelineId)
                .Select(b => new { b.Id, b.Status })
                .ToListAsync();

            var dealIds = updateDealPositionRequestDto.DealIds.ToList();
            var deals = await _db.Deals
                .Where(deal => dealIds.Contains(deal.Id))
                .ToListAsync();

            foreach (var dealId in dealIds)
            {
                var pipelineDeal = pipelineDeals.FirstOrDefault(pd => pd.DealId == dealId);
                if (pipelineDeal is null || pipelineDeal.BoardId == updateDealPositionRequestDto.TargetBoardId)
                {
                    continue;
                }

                pipelineDeal.BoardId = (Guid)updateDealPositionRequestDto.TargetBoardId!;
                var updatedDealStatus = boardStatuses.FirstOrDefault(bs => bs.Id == updateDealPositionRequestDto.TargetBoardId)?.Status ?? string.Empty;
                // updating dealStatus field in 'PipelineDeals' table
                pipelineDeal.Status = updatedDealStatus;
                _db.PipelineDeals.Update(pipelineDeal);

                var deal = deals.FirstOrDefault(d => d.Id == dealId);
                if (deal == null)
                {
                    continue;
                }

                // updating dealStatus field in 'Deals' table
                deal.Status = updatedDealStatus;
                _db.Deals.Update(deal);
            }

            await _db.SaveChangesAsync();

            return new DynamicResponseType<UpdateDealPositionResponse>
            {
                StatusCode = SyreRenConstants.Status200Success,
                Message = SyreRenConstants.Status200SuccessMessage,
            };
        }

        public async Task<DynamicResponseType<DeleteDealResponseType>> DeleteDeal(Guid dealId)
        {
            var currentUserId = _jwtToken.ExtractUserId();
            return await _db.Deals
                .Where(d => d.Id == dealId && d.UserId == currentUserId)
                .FirstOrDefaultAsync()
                is Deal deal
                    ? await _db.PipelineDeals
                        .Where(pd => pd.DealId == deal.Id)
                        .FirstOrDefaultAsync()
                            is PipelineDeal pipelineDeal
                            ? await _db.BoardOrders
                                .Where(bo => bo.BoardId == pipelineDeal.BoardId && bo.DealId == deal.Id)
                                .FirstOrDefaultAsync()
                                    is BoardOrder boardOrder
                                    ? await (async Task<DynamicResponseType<DeleteDealResponseType>> () =>
                                    {
                                        _db.BoardOrders
                                            .Remove(boardOrder);

                                        _db.PipelineDeals
                                            .Remove(pipelineDeal);

                                        _db.Deals
                                            .Remove(deal);

                                        await _db.SaveChangesAsync();

                                        return new DynamicResponseType<DeleteDealResponseType>
                                        {
                                            StatusCode = SyreRenConstants.Status200Success,
                                            Message = string.Format(SyreRenConstants.ItemDeletedSuccessfully, SyreRenConstants.ItemSuccessfullyDeletedTitle)
                                        };
                                    })()
                                    : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemFailedToDeleted, SyreRenConstants.itemFailedDeleteTitle, SyreRenConstants.itemFailedDeleteMessage) }
                            : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemFailedToDeleted, SyreRenConstants.itemFailedDeleteTitle, SyreRenConstants.itemFailedDeleteMessage) }
                    : new DynamicResponseType<DeleteDealResponseType> { StatusCode = SyreRenConstants.Status422UnprocessableEntity, Message = string.Format(SyreRenConstants.ItemFailedToDeleted, SyreRenConstants.itemFailedDeleteTitle, SyreRenConstants.itemFailedDeleteMessage) };
        }

        public async Task<ResponseType> AddDealTag(AddDealTagDto tagDto)
        {
            try
            {
                #region variable
                // Check if the deal exists
                var parentId = _jwtToken.ExtractParentId();
                Guid currentUserId = _jwtToken.ExtractUserId();
                var dealExist = await _db.Deals.FirstOrDefaultAsync(x => x.Id == tagDto.DealId && (x.UserId == parentId || x.User.ParentId == parentId));
                if (dealExist == null)
                {
                    return new ResponseType() { StatusCode = SyreRenConstants.Status404NotFound, Message = SyreRenConstants.DealDoesNotExist };
                }
                var existingTag = await _db.Tags.Where(x => x.CreatedBy == parentId).Select(x => x.Name).ToListAsync();
                var newtags = new List<Tag>();
                tagDto.Tags.ToList().ForEach(tag =>
                {
                    if (!existingTag.Contains(tag))
                    {
                        newtags.Add(new Tag { Name = tag, UserId = currentUserId });
                    }
                });
                if (newtags.Any())
                {
                    _db.Tags.AddRange(newtags);
                    await _db.SaveChangesAsync();
                }
                var tagIds = await _db.Tags.Where(tag => tagDto.Tags.Contains(tag.Name) && (tag.CreatedBy == parentId || tag.UserId == currentUserId)).Select(t => t.Id).ToListAsync();


                // Fetch the tags that are already associated with the deal, using projection
                var existingTagIds = await _db.DealTags
                    .Where(dt => dt.DealId == tagDto.DealId && tagIds.Contains((Guid)dt.TagId!))
                    .Select(dt => dt.TagId)
                    .ToListAsync();

                // Prepare list of new DealTag entities that need to be inserted
                var newDealTags = tagIds
                    .Where(tagId => !existingTagIds.Contains(tagId))
                    .Select(tagId => new DealTag
                    {
                        DealId = tagDto.DealId,
                        TagId = tagId
                    })
                    .ToList();

                _db.DealTags.AddRange(newDealTags);
                await _db.SaveChangesAsync();
                #endregion

                #region return response
                return new ResponseType() { StatusCode = SyreRenConstants.Status200Success, Message = "Deal tag updated successfully." };
                #endregion
            }
            catch (Exception ex)
            {
                return new ResponseType() { StatusCode = SyreRenConstants.Status500InternalServerError, Message = ex.Message };
            }
        }

    }

}
