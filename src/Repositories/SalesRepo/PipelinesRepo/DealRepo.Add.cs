/*
 * Creates a sales deal along with its custom-field values, stage reason, team or user assignments,
 * contacts, tags and a creation log entry, all inside one database transaction. The request checks
 * on users versus teams and on the reason for the Won and Loss boards run before the transaction
 * opens. The deal row is saved first so that its generated Id can serve as the foreign key for
 * every child row. Custom-field values are checked against their stored definitions and the
 * messages are grouped by field name. Any such error rolls the whole transaction back and returns
 * a validation response instead of the deal, and any exception rolls back and becomes a 500
 * response.
 */
using System.Net;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Enums.CustomFields;
using syreren.Services;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Serilog;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.DTO.Global;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        /// <summary>
        /// The result is typed as object because it can be two different shapes. Success, conflict,
        /// bad request and exceptions return a ResponseType, while custom-field failures return a
        /// ValidationErrorResponse. The two carry the HTTP status in differently named properties,
        /// StatusCode and Status.
        /// </summary>
        public async Task<object> AddDeal(CreateDealRequestDto dealDto)
        {
            // Teams and users cannot both be given: a request with at least one entry in both
            // lists gets a 409 before the database is touched. An empty list counts as not given,
            // so an empty teamIds list with two userIds passes.
            if (dealDto.teamIds != null && dealDto.teamIds.Any() && dealDto.userIds != null && dealDto.userIds.Any())
            {
                return new ResponseType
                {
                    StatusCode = (int)HttpStatusCode.Conflict,
                    Message =
                        "You cannot specify both users and teams in this request. Please choose either users or teams, but not both"
                };
            }

            // The board is looked up outside the transaction. If no board has this id, the reason
            // check is skipped and no reason is written later, but the deal is still created with
            // that BoardId.
            var board = await _lorrafenContext.Boards.FindAsync(dealDto.boardId);
            if (board != null)
            {
                // Only boards named exactly "Won" or "Loss" demand a reasonId here. The comparison
                // is case-sensitive, so a board named "won" needs none.
                if (board.Name == "Won" || board.Name == "Loss")
                {
                    if (!dealDto.reasonId.HasValue)
                    {
                        return new ResponseType()
                        {
                            StatusCode = (int)HttpStatusCode.BadRequest,
                            Message = "Please select the reason for Stage"
                        };
                    }
                }
            }
            // errors is returned only for custom-field failures. customFieldErrors maps a field
            // name to every message gathered for it, so two problems on one field end up in one
            // list.
            var errors = new ValidationErrorResponse();
            var customFieldErrors = new Dictionary<string, List<string>>();
            // Every save from here to the commit shares this transaction, so the deal saved below
            // is undone if a later step rolls back. The await using disposes the transaction when
            // the method exits.
            await using var transaction = await _lorrafenContext.Database.BeginTransactionAsync();

            try
            {
                // userId is the acting caller, and parentId, resolved from it, becomes the deal's
                // owner. The two can differ, and that decides whether the caller is added to the
                // assigned users further down.
                var userId = _lorrafenHelper.ExtractUserId();

                var extractor = new ExtractParentId(_lorrafenContext);
                var parentId = await extractor.GetParentIdAsync(userId);
                var timezone = _lorrafenHelper.ExtractTimezone();
                // A new deal goes to the end of its board for this owner. The nullable cast makes
                // MaxAsync return null on an empty set instead of throwing, and that null becomes
                // -1.
                var maxIndexInBoard = await _lorrafenContext.Deals.Where(deal => deal.UserId == parentId)
                    .Where(deal => deal.BoardId == dealDto.boardId).MaxAsync(deal => (int?)deal.Index) ?? -1;
                // With no deals on the board the maximum is -1, which gives Index 0; with indexes
                // 0 to 4 it is 4, which gives 5. Only the date part of closingDate is passed, with
                // the caller's timezone, to the timezone helper. organizationId is read with
                // Guid.Parse, so a malformed id throws and ends in the catch block with a 500.
                Deal deal = new Deal
                {
                    Name = dealDto.name,
                    Amount = dealDto.amount,
                    Description = dealDto.description,
                    ClosingDate = _lorrafenTimezoneHelper.ConvertToUtc(dealDto.closingDate.Date, timezone),
                    Index = maxIndexInBoard < 0 ? 0 : maxIndexInBoard + 1,
                    BoardId = dealDto.boardId,
                    DealTypeId = dealDto.dealTypeId,
                    OrganizationId = dealDto.organizationId == null ? null : Guid.Parse(dealDto.organizationId),
                    UserId = parentId
                };

                // Saving here, before the custom fields, assigns deal.Id, which every child row
                // below needs. The save is still inside the transaction, so a later rollback
                // removes the deal.
                _lorrafenContext.Deals.Add(deal);
                await _lorrafenContext.SaveChangesAsync();
                
                // A null customFields skips the whole validation and insert block. An empty list
                // passes through with no errors and no rows.
                if (dealDto.customFields!= null)
                {
                    // Each entry's key is a CustomFieldDeal Id, and all referenced definitions are
                    // loaded in one query rather than one query per field.
                    var cfIds = dealDto.customFields.Select(x => x.key).ToList();
                    var latestCustomFields = await _lorrafenContext.CustomFieldDeals
                    .Where(x => cfIds.Contains(x.Id))
                    .ToListAsync();
                    // Only fields present in the request are checked, so a required definition the
                    // request leaves out is not examined here. A key that matches no loaded
                    // definition skips validation but is still written by the insert loop further
                    // down.
                    foreach (var customFieldDto in dealDto.customFields)
                    {
                        // Find the corresponding CustomFieldDeal for the provided CustomFieldId
                        var customFieldDeal = latestCustomFields.FirstOrDefault(cfo => cfo.Id == customFieldDto.key);


                        if (customFieldDeal != null)
                        {
                            string fieldName = customFieldDeal.FieldName;
                            // The general required check treats both null and "" as missing, while
                            // a value of only spaces counts as present. Checkbox, Radio and
                            // Dropdown then apply their own rules in the switch below.
                            if (customFieldDeal.IsRequired)
                            {
                                //Validate for Null or Blank
                                if (customFieldDto.value == null || customFieldDto.value == "")
                                {
                                    // Every error branch in this loop follows the same pattern:
                                    // append to the field's list if the key exists, otherwise
                                    // start a new list.
                                    if (customFieldErrors.ContainsKey(fieldName))
                                    {
                                        customFieldErrors[fieldName].Add($"{customFieldDeal.FieldName} field is required!");
                                    }
                                    else
                                    {
                                        customFieldErrors[fieldName] = new List<string> { $"{customFieldDeal.FieldName} field is required!" };
                                    }
                                }
                            }

                            // Most format checks first break on a blank value, so an optional
                            // field left empty is accepted. Url, and any type without a case here,
                            // accept any value unchanged.
                            switch (customFieldDeal.CustomFieldType)
                            {
                                // Handle different CustomFieldTypes and validate the value
                                case CustomFieldType.Url: { break; }
                                case CustomFieldType.Checkbox:
                                    {
                                        // A required checkbox must carry the text "true" in any
                                        // letter case. "True" passes, but "false", "1", null or ""
                                        // each add an error. A checkbox that is not required is
                                        // never checked.
                                        if (customFieldDeal.IsRequired && customFieldDto.value?.ToLower() != "true")
                                        {
                                            if (customFieldErrors.ContainsKey(fieldName))
                                            {
                                                customFieldErrors[fieldName].Add($"{customFieldDeal.FieldName} must be checked!");
                                            }
                                            else
                                            {
                                                customFieldErrors[fieldName] = new List<string> { $"{customFieldDeal.FieldName} must be checked!" };
                                            }
                                        }
                                        break;
                                    }
                                // Date values are checked by subtype with IsDateOnly or
                                // IsDateTime. The parsed dates are discarded, so the stored value
                                // is the original string. A definition with no SubType, or with a
                                // subtype not listed, accepts any value.
                                case CustomFieldType.Date:
                                    {
                                        //For Date Picker and date and time picker
                                        if (customFieldDto.value == null || customFieldDto.value == "") { break; }
                                        var subtype = customFieldDeal.SubType;
                                        if (subtype == null) { break; }
                                        switch (subtype)
                                        {
                                            case SubType.DatePicker:
                                                {

                                                    var isCorrectDate = IsDateOnly(customFieldDto.value, out DateTime date);
                                                    if (!isCorrectDate)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid date provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid date provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.DateAndTime:
                                                {

                                                    var isCorrectDateTime = IsDateTime(customFieldDto.value, out DateTime dateTime);
                                                    if (!isCorrectDateTime)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid datetime provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid datetime provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                // An email is checked with IsValidEmail and then, if the
                                // definition is marked encrypted, replaced in place with its
                                // encrypted form. Because customFieldDto.value is overwritten, the
                                // insert loop stores the encrypted text. Email is the only type
                                // this method encrypts.
                                case CustomFieldType.Email:
                                    {
                                        if (customFieldDto.value == null || customFieldDto.value == "") { break; }
                                        //Email validator
                                        var isValidEmail = IsValidEmail(customFieldDto.value!);
                                        if (!isValidEmail)
                                        {
                                            if (customFieldErrors.ContainsKey(fieldName))
                                            {
                                                customFieldErrors[fieldName].Add($"Invalid email provided for {customFieldDeal.FieldName}!");
                                            }
                                            else
                                            {
                                                customFieldErrors[fieldName] = new List<string> { $"Invalid email provided for {customFieldDeal.FieldName}!" };
                                            }
                                        }
                                        if (customFieldDeal.IsEncrypted)
                                        {
                                            customFieldDto.value = EncryptionHelper.Encrypt(customFieldDto.value!);
                                        }
                                        break;
                                    }

                                // The subtype picks the parser: int for Number, long for
                                // LongNumber and decimal for Decimal. For example, "3000000000" is
                                // outside int range and fails Number but passes LongNumber, and
                                // "12.5" fails both integer subtypes. Percent is left to
                                // IsPercentage, and the original string is what gets stored in
                                // every case.
                                case CustomFieldType.Number:
                                    {
                                        if (customFieldDto.value == null || customFieldDto.value == "") { break; }
                                        var subType = customFieldDeal.SubType;
                                        if (subType == null) { break; }
                                        switch (subType)
                                        {
                                            case SubType.Number:
                                                {
                                                    var isvalidInt = int.TryParse(customFieldDto.value, out int value);
                                                    if (!isvalidInt)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid number provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid number provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.LongNumber:
                                                {
                                                    var isvalidLong = long.TryParse(customFieldDto.value, out long value);
                                                    if (!isvalidLong)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid Long Number provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid Long Number provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.Decimal:
                                                {
                                                    var isvalidDecimal = decimal.TryParse(customFieldDto.value, out decimal value);
                                                    if (!isvalidDecimal)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid Decimal Number provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid Decimal Number provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.Percent:
                                                {
                                                    var isPercentage = IsPercentage(customFieldDto.value);
                                                    if (!isPercentage)
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Invalid Percentage provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Invalid Percentage provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                        }
                                        break;
                                    }
                                // Radio checks only presence, and only when the field is required,
                                // so any non-empty value passes.
                                case CustomFieldType.Radio:
                                    {
                                        if (customFieldDeal.IsRequired && (customFieldDto.value == null || customFieldDto.value == ""))
                                        {
                                            if (customFieldErrors.ContainsKey(fieldName))
                                            {
                                                customFieldErrors[fieldName].Add($"{customFieldDeal.FieldName} field is required!");
                                            }
                                            else
                                            {
                                                customFieldErrors[fieldName] = new List<string> { $"{customFieldDeal.FieldName} field is required!" };
                                            }
                                        }
                                        break;
                                    }
                                // A phone value must parse as a long, and then the digit count of
                                // the parsed number is compared with PhoneCharacterLength. Parsing
                                // drops leading zeros, so with a limit of 10, "01234567890"
                                // becomes 1234567890 with 10 digits and passes, because only a
                                // greater length fails. A value such as "555-1234" does not parse
                                // and gets the "must be a number" message.
                                case CustomFieldType.Tel:
                                    {
                                        if (customFieldDto.value == null || customFieldDto.value == "") { break; }

                                        if (long.TryParse(customFieldDto.value.ToString(), out long number))
                                        {
                                            var length = number.ToString().Length;
                                            //Character length validation
                                            if (length > customFieldDeal.PhoneCharacterLength)
                                            {
                                                if (customFieldErrors.ContainsKey(fieldName))
                                                {
                                                    customFieldErrors[fieldName].Add($"Character length must be less than {customFieldDeal.PhoneCharacterLength} for {customFieldDeal.FieldName}!");
                                                }
                                                else
                                                {
                                                    customFieldErrors[fieldName] = new List<string> { $"Character length must be less than {customFieldDeal.PhoneCharacterLength} for {customFieldDeal.FieldName}!" };
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (customFieldErrors.ContainsKey(fieldName))
                                            {
                                                customFieldErrors[fieldName].Add($"The value for {customFieldDeal.FieldName} must be a number!");
                                            }
                                            else
                                            {
                                                customFieldErrors[fieldName] = new List<string> { $"The value for {customFieldDeal.FieldName} must be a number!" };
                                            }

                                        }
                                        break;
                                    }
                                // Dropdown, like Radio, checks only presence when required, so any
                                // non-empty value is accepted.
                                case CustomFieldType.Dropdown:
                                    {
                                        if (customFieldDeal.IsRequired && (customFieldDto.value == null || customFieldDto.value == ""))
                                        {
                                            if (customFieldErrors.ContainsKey(fieldName))
                                            {
                                                customFieldErrors[fieldName].Add($"{customFieldDeal.FieldName} field is required!");
                                            }
                                            else
                                            {
                                                customFieldErrors[fieldName] = new List<string> { $"{customFieldDeal.FieldName} field is required!" };
                                            }
                                        }
                                        break;
                                    }
                                // Time values are checked by subtype with IsHour, IsHourMinute or
                                // IsHourMinuteSecond. Blank values, and definitions with no
                                // SubType, are skipped.
                                case CustomFieldType.Time:
                                    {
                                        if (customFieldDto.value == null || customFieldDto.value == "") { break; }
                                        var subtype = customFieldDeal.SubType;
                                        if (subtype == null) { break; }
                                        switch (subtype)
                                        {
                                            case SubType.Hour:
                                                {
                                                    if (!IsHour(customFieldDto.value))
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Not an valid hour provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Not an valid hour provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.HourMinute:
                                                {
                                                    if (!IsHourMinute(customFieldDto.value))
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Not an valid hour and minutes provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Not an valid hour and minutes provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                            case SubType.HourMinuteSecond:
                                                {
                                                    if (!IsHourMinuteSecond(customFieldDto.value))
                                                    {
                                                        if (customFieldErrors.ContainsKey(fieldName))
                                                        {
                                                            customFieldErrors[fieldName].Add($"Not an valid hour and minutes and seconds provided for {customFieldDeal.FieldName}!");
                                                        }
                                                        else
                                                        {
                                                            customFieldErrors[fieldName] = new List<string> { $"Not an valid hour and minutes and seconds provided for {customFieldDeal.FieldName}!" };
                                                        }
                                                    }
                                                    break;
                                                }
                                        }

                                        break;
                                    }

                                default:
                                    {
                                        break;
                                    }

                            }
                        }
                    }
                    // Errors are checked only after every field has been examined, so the response
                    // lists all problems at once. The rollback removes the deal saved above, and
                    // the customFieldErrors flag tells the client that Errors is keyed by
                    // custom-field name.
                    if (customFieldErrors.Any())
                    {
                        await transaction.RollbackAsync();
                        errors.Status = (int)HttpStatusCode.BadRequest;
                        errors.customFieldErrors = true;
                        errors.title = "One or more validation errors occurred";
                        errors.Errors = customFieldErrors;
                        return errors;
                    }

                    //if no errors then add to database
                    foreach (var customFieldDto in dealDto.customFields)
                    {
                        // These rows are only added to the context and are written by the next
                        // SaveChangesAsync. Each row stores the value as sent, or the encrypted
                        // text for encrypted email fields.
                        var dealCustomField = new DealCustomField
                        {
                            DealId = deal.Id, CustomFieldDealId = customFieldDto.key, FieldValue = customFieldDto.value
                        };
                        _lorrafenContext.DealCustomFields.Add(dealCustomField);
                    }
                }
                // A reason is written only when a reasonId was sent and the board name contains
                // "Won" or "Loss". This test uses Contains rather than the exact match at the top,
                // so a board named "Won deals" stores a reason without having required one.
                // ReasonRemarkId goes through Guid.Parse, so a missing or malformed value throws
                // and the whole deal is rolled back.
                if (dealDto.reasonId.HasValue && board != null && (board.Name.Contains("Won") || board.Name.Contains("Loss")))
                {
                    var reason = new AddDealReasonDto()
                    {
                        DealId = deal.Id,
                        ReasonId = dealDto.reasonId!.Value,
                        ReasonRemarkId = Guid.Parse(dealDto.ReasonRemarkId),
                    };
                    await _lorrafenDealReasonRepo.AddDealReason(reason);
                }

                // When the caller is not the owner and no teams were given, the caller is appended
                // to the assigned users, creating the list if it was null. This links the creator
                // to the deal; when teams are given, the caller is not added.
                if (userId != parentId && (dealDto.teamIds == null || !dealDto.teamIds.Any()))
                {
                    dealDto.userIds ??= new List<Guid>();
                    dealDto.userIds.Add(userId);
                }

                // Only one of the team and user blocks can add rows. When teams are given, the
                // conflict check has already ensured the request's user list is empty, and the
                // caller was not added above.
                if (dealDto.teamIds != null && dealDto.teamIds.Any())
                {
                    foreach (var teamId in dealDto.teamIds!)
                    {
                        DealTeam dealTeam = new DealTeam()
                        {
                            DealId = deal.Id,
                            TeamId = teamId,
                        };
                        _lorrafenContext.DealTeams.Add(dealTeam);
                    }

                    await _lorrafenContext.SaveChangesAsync();
                }

                if (dealDto.userIds != null && dealDto.userIds.Any())
                {
                    foreach (var insertUserId in dealDto.userIds!)
                    {
                        DealUser dealUser = new DealUser()
                        {
                            DealId = deal.Id,
                            UserId = insertUserId,
                        };
                        _lorrafenContext.DealUsers.Add(dealUser);
                    }

                    await _lorrafenContext.SaveChangesAsync();
                }
                
                // Contacts are linked whatever the team or user choice. The SaveChangesAsync that
                // follows writes these rows, and also the custom-field rows when neither
                // assignment block saved them earlier.
                if(dealDto.contactIds != null && dealDto.contactIds.Any())
                {
                    foreach (var contactId in dealDto.contactIds!)
                    {
                        ContactDeal contactDeal = new ContactDeal()
                        {
                            DealId = deal.Id,
                            ContactId = contactId,
                        };
                        _lorrafenContext.ContactDeals.Add(contactDeal);
                    }
                }
                
                await _lorrafenContext.SaveChangesAsync();
            
                // Tags and the log entry run after all rows are saved but before the commit, so an
                // exception from either reaches the catch block and rolls back. The deal name is
                // HTML-encoded because it is placed inside an HTML fragment, so characters in the
                // name cannot change that markup.
                await AddTagsToDeal(dealDto.tags!, deal.Id, parentId);
                await _lorrafenLogService.CreatDealLog(userId, deal.Id,
                    $"<div><div>Created new deal</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(deal.Name)}</div></div>");
                await transaction.CommitAsync();
                // Data is the Deal entity itself, carrying the Id assigned at the first save and
                // the computed Index.
                return new ResponseType()
                {
                    StatusCode = (int)HttpStatusCode.OK,
                    Message = "Deal created successfully!",
                    Data = deal
                };
            }
            catch (Exception ex)
            {
                // Any exception after the transaction began ends here and undoes every write made
                // on this transaction. That includes Guid.Parse failures for organizationId or
                // ReasonRemarkId and database errors. The message returned is the immediate inner
                // exception's when there is one, otherwise the exception's own.
                await transaction.RollbackAsync();
                return new ResponseType()
                {
                    StatusCode = (int)HttpStatusCode.InternalServerError,
                    Message = ex.InnerException?.Message ?? ex.Message,
                };
            }
        }
    }
}
