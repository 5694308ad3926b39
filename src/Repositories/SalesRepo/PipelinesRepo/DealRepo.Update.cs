/*
 * Updates an existing deal and its related data inside one database transaction, returning either
 * a response object with a status code and message or a validation error object. The request is
 * checked first: it may not name both teams and users, and a deal moved to a board named exactly
 * "Won" or "Loss" must carry a reason. Inside the transaction the method loads the deal, checks
 * that it belongs to the caller's resolved parent user, saves the core fields, then validates
 * every submitted custom field against its stored definition. Any validation failure rolls
 * everything back, including the deal fields already saved. On success it upserts custom field
 * values, records the reason, rebuilds team and user links, contacts and tags, commits, and only
 * then writes an activity log entry.
 */
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using System.Net;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        /// <summary>
        /// Returns an object rather than a single response type because the result is either a
        /// ResponseType with status 200, 400, 403, 404, 409 or 500, or a ValidationErrorResponse
        /// with status 400. Callers must inspect the runtime type or status to tell them apart.
        /// </summary>
        public async Task<object> UpdateDeal(Guid dealId, UpdateDealRequestDto dealDto)
        {
            ResponseType response = new ();
            // A 409 comes back only when both lists are non-null and contain at least one id. A
            // request with two empty lists, or with one list null, passes this check. The check
            // runs before any database access.
            if (dealDto.teamIds != null && dealDto.teamIds.Any() && dealDto.userIds != null && dealDto.userIds.Any())
            {
                response.StatusCode = 409; // Conflict
                response.Message = "You cannot specify both users and teams at the same time. Please select either users or teams, but not both.";
                return response;
            }

            // The target board is looked up before the transaction opens. If no board matches,
            // boardInfo is null and the reason requirement below is skipped.
            var boardInfo = await _context.Boards.FindAsync(dealDto.boardId);
            // The match is exact and case-sensitive: a board named "Won" needs a reason, but one
            // named "won" or "Won Deals" does not. This return happens before the transaction
            // starts, so nothing has been written yet.
            if(boardInfo != null && (boardInfo.Name == "Won" || boardInfo.Name == "Loss") && !dealDto.reasonId.HasValue)
            {
                var reason = await _context.Reasons.FindAsync(dealDto.reasonId);
                return new ResponseType { StatusCode = 400, Message = "Please select the reason for stage"};
            }
            // Validation messages are grouped by the custom field's FieldName, and each field can
            // collect several messages. They are returned together only after all submitted fields
            // have been checked.
            ValidationErrorResponse errorResponse = new ValidationErrorResponse();
            Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
            // With await using, the transaction is disposed on every return path, including the
            // early 404 and 403 returns inside the try block, which never commit.
            await using var transaction = await _context.Database.BeginTransactionAsync();
        try{
            // The raw id from the token is kept for the activity log. Ownership, however, is
            // checked against the id returned by GetParentIdAsync, so a deal created under that
            // parent id passes the check at the ownership step.
            var getUserId = _jwtToken.ExtractUserId();
            ExtractParentId helper = new ExtractParentId(_context);
            Guid userId = await helper.GetParentIdAsync(getUserId);

            // Retrieve the existing deal from the database
            var existingDeal = await _context.Deals
            .Include(d => d.DealTeams)
            .Include(d => d.DealUsers)
            .Where(deal => deal.Id == dealId)
            .FirstOrDefaultAsync();

            // Check if the deal exists
            if (existingDeal == null)
            {
                // The message interpolates the Guid that was passed in, even though its wording
                // mentions a slug.
                response.StatusCode = 404; // Not Found
                response.Message = $"Deal with Id/Slug '{dealId}' not found!";
                return response;
            }
            // Check if the deal belongs to the user
            if (existingDeal.UserId != userId)
            {
                // Ownership is a strict equality between the deal's UserId and the resolved parent
                // id. No shared-team or shared-user rule is consulted here.
                response.StatusCode = 403; // Forbidden
                response.Message = "You are not authorized to update this deal.";
                return response;
            }
           
            // Update the deal properties
            existingDeal.Name = dealDto.name;
            // Name, amount, description and deal type are overwritten with whatever the request
            // holds, including null values, so a client that leaves one out clears it.
            existingDeal.Amount = dealDto.amount;
            existingDeal.Description = dealDto.description;
            // When no closing date is sent, the current local time from DateTime.Now is stored,
            // not a null value.
            existingDeal.ClosingDate = dealDto.closingDate ?? DateTime.Now;
            existingDeal.DealTypeId = dealDto.dealTypeId;
            // Guid.Parse throws on a malformed organization id. The catch block then rolls back
            // and returns 500 with the parse error's message.
            existingDeal.OrganizationId = dealDto.organizationId == null ? null : Guid.Parse(dealDto.organizationId);
            existingDeal.UpdatedAt = DateTime.UtcNow;

            // Calculate new index if boardId is changing
            if (existingDeal.BoardId != dealDto.boardId)
            {
                // Casting to int? makes MaxAsync return null for an empty board instead of
                // throwing. The ?? then turns that into -1. Example: if the target board holds
                // deals with indexes 0, 1 and 4, maxIndex is 4 and the moved deal gets index 5. If
                // the board is empty, maxIndex is -1 and the deal gets index 0.
                int maxIndex = await _context.Deals
                .Where(deal => deal.BoardId == dealDto.boardId)
                .MaxAsync(deal => (int?)deal.Index) ?? -1;
                // The index is recalculated only when the board actually changes. A deal that
                // stays on its board keeps its current position.
                existingDeal.BoardId = dealDto.boardId;
                existingDeal.Index = maxIndex >= 0 ? maxIndex + 1 : 0;
            }
            
            _context.Deals.Update(existingDeal);
            // This save happens before custom field validation. It is still undone by the rollback
            // at the errors check, because it runs inside the open transaction.
            await _context.SaveChangesAsync();

            if(dealDto.customFields != null)
            {
                // All submitted keys are fetched in one query and matched in memory below. A key
                // with no matching definition is skipped without any error, and its value is never
                // stored.
                var cfIds = dealDto.customFields.Select(x => x.key).ToList();
                var getCustomFields = await _context.CustomFieldDeals.Where(x => cfIds.Contains(x.Id)).ToListAsync();
                foreach (var customFieldDto in dealDto.customFields)
                {
                    var validateCustomFields = getCustomFields.FirstOrDefault(cfo => cfo.Id == customFieldDto.key);
                    if(validateCustomFields != null){
                        string cfKey = validateCustomFields.FieldName;
                        // The generic required check applies to every field type, and the
                        // type-specific switch below runs afterwards on the same value.
                        if(validateCustomFields.IsRequired){
                            if(string.IsNullOrEmpty(customFieldDto.value)){
                                if (errors.ContainsKey(cfKey))
                                {
                                    // If key exists, add the value to the existing list
                                    errors[cfKey].Add(validateCustomFields.FieldName + " field is required!");
                                }
                                else
                                {
                                    // If key does not exist, create a new key-value pair
                                    errors[cfKey] = new List<string> { validateCustomFields.FieldName + " field is required!" };
                                }
                            }
                        }
                        // Each case checks its own type. A Url value passes with no format check
                        // at all.
                        if(validateCustomFields.CustomFieldType != null){
                            switch(validateCustomFields.CustomFieldType){
                                case Utils.Enums.CustomFields.CustomFieldType.Url:
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Checkbox:
                                    if(validateCustomFields.IsRequired){
                                        // ToLower makes the comparison case-insensitive, so "TRUE"
                                        // or "True" counts as checked. Any other value, including
                                        // null or "false", fails a required checkbox.
                                        if(customFieldDto.value?.ToLower() == "true"){
                                            break;
                                        }
                                        if (errors.ContainsKey(cfKey))
                                        {
                                            // If key exists, add the value to the existing list
                                            errors[cfKey].Add(validateCustomFields.FieldName + " must be checked!");
                                        }
                                        else
                                        {
                                            // If key does not exist, create a new key-value pair
                                            errors[cfKey] = new List<string> { validateCustomFields.FieldName + " must be checked!" };
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Date:
                                    // Empty or null date values are not format-checked here.
                                    // Whether they are allowed depends only on the IsRequired
                                    // check above.
                                    if (customFieldDto.value != null && customFieldDto.value != "")
                                    {
                                        if(validateCustomFields.SubType != null){
                                            switch(validateCustomFields.SubType){
                                                case Utils.Enums.CustomFields.SubType.DatePicker:
                                                    // Only the boolean from the helper is used. The
                                                    // parsed value is discarded, and the original string
                                                    // is what gets stored later.
                                                    bool isValidDate = IsDateOnly(customFieldDto.value, out DateTime dateOnly);
                                                    if(!isValidDate){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid date provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid date provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.DateAndTime:
                                                    bool isValidDateTime = IsDateTime(customFieldDto.value, out DateTime dateTime);
                                                    if(!isValidDateTime){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid datetime provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid datetime provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Email:
                                    // The value is checked for a valid email format before it is
                                    // encrypted. If encryption ran first, the format check would
                                    // see ciphertext.
                                    if (customFieldDto.value != null && customFieldDto.value != "")
                                    {
                                        var validateEmail = IsValidEmail(customFieldDto.value);
                                        if(!validateEmail){
                                            if (errors.ContainsKey(cfKey))
                                            {
                                                // If key exists, add the value to the existing list
                                                errors[cfKey].Add("Invalid email provided for " + validateCustomFields.FieldName + "!");
                                            }
                                            else
                                            {
                                                // If key does not exist, create a new key-value pair
                                                errors[cfKey] = new List<string> { "Invalid email provided for " + validateCustomFields.FieldName + "!" };
                                            }
                                        }

                                        if (validateCustomFields.IsEncrypted == true){               
                                            // Encryption overwrites the value on the request DTO
                                            // itself, and the persistence loop below reads that
                                            // same DTO. As a result the encrypted text is what
                                            // ends up in FieldValue. An invalid email never
                                            // reaches storage, because any error stops the method
                                            // at the errors check.
                                            customFieldDto.value = EncryptionHelper.Encrypt(customFieldDto.value);
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Number:
                                    if (customFieldDto.value != null && customFieldDto.value != "")
                                    {
                                        if(validateCustomFields.SubType != null){
                                            switch(validateCustomFields.SubType){
                                                case Utils.Enums.CustomFields.SubType.Number:
                                                    // int.TryParse limits the Number subtype to the
                                                    // Int32 range. For example, "3000000000" fails here
                                                    // but would pass the LongNumber subtype.
                                                    var isNumber = int.TryParse(customFieldDto.value.ToString(), out int number);
                                                    if(!isNumber){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid number provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid number provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.LongNumber:
                                                    var isLongNumber = long.TryParse(customFieldDto.value.ToString(), out long longNumber);
                                                    if(!isLongNumber){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid Long Number provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid Long Number provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.Decimal:
                                                    // decimal.TryParse with no culture argument uses the
                                                    // current thread culture. That culture decides
                                                    // whether "1,5" or "1.5" is accepted.
                                                    var isDecimal = decimal.TryParse(customFieldDto.value.ToString(), out decimal decimalN);
                                                    if(!isDecimal){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid Decimal Number provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid Decimal Number provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.Percent:
                                                    // Percent values go through the IsPercentage helper
                                                    // instead of a plain numeric parse.
                                                    var isPercentage = IsPercentage(customFieldDto.value);
                                                    if(!isPercentage){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Invalid Percentage provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Invalid Percentage provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Radio:
                                    // Radio and Dropdown repeat the required check from above,
                                    // comparing against null and "" directly.
                                    bool isRadioTrue = validateCustomFields.IsRequired;
                                    if(isRadioTrue && (customFieldDto.value == null || customFieldDto.value == "")){
                                        if (errors.ContainsKey(cfKey))
                                        {
                                            // If key exists, add the value to the existing list
                                            errors[cfKey].Add(validateCustomFields.FieldName + " field is required!");
                                        }
                                        else
                                        {
                                            // If key does not exist, create a new key-value pair
                                            errors[cfKey] = new List<string> { validateCustomFields.FieldName + " field is required!" };
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Tel:
                                    if (customFieldDto.value != null && customFieldDto.value != "")
                                    {
                                        // The length is measured on the parsed number, not on the
                                        // raw text. Leading zeros and surrounding whitespace are
                                        // therefore not counted. Example: with
                                        // PhoneCharacterLength 10, "00123456789" parses to
                                        // 123456789, which has 9 digits and passes. "+15551234567"
                                        // parses to 15551234567, which has 11 digits and is
                                        // rejected.
                                        if (long.TryParse(customFieldDto.value.ToString(), out long longNumbers))
                                        {
                                            // The value is rejected only when its length exceeds
                                            // PhoneCharacterLength, so a value exactly that long
                                            // is accepted.
                                            if(longNumbers.ToString().Length > validateCustomFields.PhoneCharacterLength)
                                            {
                                                if (errors.ContainsKey(cfKey))
                                                {
                                                    // If key exists, add the value to the existing list
                                                    errors[cfKey].Add($"Character length must be less than {validateCustomFields.PhoneCharacterLength} for {validateCustomFields.FieldName}!");
                                                }
                                                else
                                                {
                                                    // If key does not exist, create a new key-value pair
                                                    errors[cfKey] = new List<string> { $"Character length must be less than {validateCustomFields.PhoneCharacterLength} for {validateCustomFields.FieldName}!" };
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Any value that long.TryParse rejects lands here, for
                                            // example one containing spaces inside it, dashes or
                                            // parentheses.
                                            if (errors.ContainsKey(cfKey))
                                            {
                                                // If key exists, add the value to the existing list
                                                errors[cfKey].Add("The value for " + validateCustomFields.FieldName + " must be a number!");
                                            }
                                            else
                                            {
                                                // If key does not exist, create a new key-value pair
                                                errors[cfKey] = new List<string> { "The value for " + validateCustomFields.FieldName + " must be a number!" };
                                            }
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Dropdown:
                                    bool isRequiredTrue = validateCustomFields.IsRequired;
                                    if(isRequiredTrue && (customFieldDto.value == null || customFieldDto.value == "")){
                                        if (errors.ContainsKey(cfKey))
                                        {
                                            // If key exists, add the value to the existing list
                                            errors[cfKey].Add(validateCustomFields.FieldName + " field is required!");
                                        }
                                        else
                                        {
                                            // If key does not exist, create a new key-value pair
                                            errors[cfKey] = new List<string> { validateCustomFields.FieldName + " field is required!" };
                                        }
                                    }
                                    break;
                                case Utils.Enums.CustomFields.CustomFieldType.Time:
                                    if (customFieldDto.value != null && customFieldDto.value != ""){
                                        if(validateCustomFields.SubType != null){
                                            switch(validateCustomFields.SubType){
                                                // Each time subtype delegates to its own helper. A
                                                // SubType that matches none of these cases adds no
                                                // error.
                                                case Utils.Enums.CustomFields.SubType.Hour:
                                                    if(!IsHour(customFieldDto.value)){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Not an valid hour provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Not an valid hour provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.HourMinute:
                                                    if(!IsHourMinute(customFieldDto.value)){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Not an valid hour and minutes provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Not an valid hour and minutes provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case Utils.Enums.CustomFields.SubType.HourMinuteSecond:
                                                    if(!IsHourMinuteSecond(customFieldDto.value)){
                                                        if (errors.ContainsKey(cfKey))
                                                        {
                                                            // If key exists, add the value to the existing list
                                                            errors[cfKey].Add("Not an valid hour and minutes and seconds provided for " + validateCustomFields.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            // If key does not exist, create a new key-value pair
                                                            errors[cfKey] = new List<string> { "Not an valid hour and minutes and seconds provided for " + validateCustomFields.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // The rollback here also discards the deal field update saved earlier, so a failed
            // validation leaves the deal unchanged. customFieldErrors lets callers tell this 400
            // apart from the reason check's 400, which is a plain ResponseType.
            if(errors.Any()){
                await transaction.RollbackAsync();
                errorResponse.Status = 400;
                errorResponse.customFieldErrors = true;
                errorResponse.title = "One or more validation errors occurred";
                errorResponse.Errors = errors;
                return errorResponse;
            }

            
            // This second pass runs only after every field has passed validation. Each key's
            // definition is queried again one at a time, and keys with no definition are skipped
            // as before.
            if(dealDto.customFields != null)
            {
                foreach (var customFieldDto in dealDto.customFields)
                {
                    var createCustomField = await _context.CustomFieldDeals.FirstOrDefaultAsync(cfo =>  cfo.Id == customFieldDto.key);
                    if(createCustomField != null)
                    {
                        // The pair of deal id and definition id identifies one stored value. An
                        // existing row is overwritten, and otherwise a new row is added. A key
                        // that appears twice in the request finds no row on its second pass
                        // either, because nothing has been saved yet, so it is added twice.
                        var entry = await _context.DealCustomFields.FirstOrDefaultAsync(x =>  x.CustomFieldDealId == customFieldDto.key && x.DealId == existingDeal.Id);
                        if(entry != null){
                            entry.FieldValue = customFieldDto.value;   
                            _context.DealCustomFields.Update(entry);
                        }else{
                            var customDealField = new DealCustomField{
                                CustomFieldDealId = createCustomField.Id,
                                DealId = existingDeal.Id,
                                FieldValue = customFieldDto.value
                            };
                            _context.DealCustomFields.Add(customDealField);
                        }
                    }
                }
                // A single save writes all custom field inserts and updates together.
                await _context.SaveChangesAsync();
            }
            // The deal is marked as updated and saved again after the custom field writes.
            _context.Deals.Update(existingDeal);
            await _context.SaveChangesAsync();
            // A reason is recorded whenever one is supplied, even if the board is not a won or
            // lost board.
            if(dealDto.reasonId != null){
                // This lookup runs synchronously. Unlike the earlier check, it matches by
                // substring, so a board named "Won Deals" takes this branch.
                var board = _context.Boards
                    .Where(b => b.Id == dealDto.boardId)
                    .Select(b => b.Name)
                    .FirstOrDefault();
                if(board != null && (board.Contains("Won") || board.Contains("Loss"))){
                    // Guid.Parse throws on a malformed remark id, which sends control to the catch
                    // block and rolls back everything. A missing remark id is sent as Guid.Empty.
                    var reasonInfo = new AddDealReasonDto{
                        DealId = existingDeal.Id,
                        ReasonId = dealDto.reasonId.Value,
                        ReasonRemarkId = !string.IsNullOrEmpty(dealDto.ReasonRemarkId) ? Guid.Parse(dealDto.ReasonRemarkId) : Guid.Empty
                    };
                    // Both branches hand an AddDealReasonDto with the same three values to the
                    // reason repository. This runs inside the same transaction only if that
                    // repository uses the same context.
                    await _dealReasonRepository.UpdateDealReason(reasonInfo);
                }else{
                    var reasonInfo = new AddDealReasonDto{
                        DealId = existingDeal.Id,
                        ReasonId = dealDto.reasonId.Value,
                        ReasonRemarkId = !string.IsNullOrEmpty(dealDto.ReasonRemarkId) ? Guid.Parse(dealDto.ReasonRemarkId) : Guid.Empty
                    };
                    await _dealReasonRepository.UpdateDealReason(reasonInfo);
                }
            }

            // Remove existing team and user associations
            foreach (var dealTeam in existingDeal.DealTeams.ToList())
            {
                // ToList takes a snapshot so the navigation collection can be changed while it is
                // being iterated. The collections were filled by the Include calls when the deal
                // was loaded.
                existingDeal.DealTeams.Remove(dealTeam);
            }
            foreach (var dealUser in existingDeal.DealUsers.ToList())
            {
                existingDeal.DealUsers.Remove(dealUser);
            }

                // The cleared associations are saved before the helper calls, so
                // UpdateDealTeamsAndUsers starts from a deal with no stored team or user links.
                await _context.SaveChangesAsync();
                // Update team and user associations
                await UpdateDealTeamsAndUsers(dealId, dealDto.teamIds, dealDto.userIds);
                // Update contact associations
                await UpdateDealContacts(dealId, dealDto.contactIds);
                // Update tags 
                await UpdateTagsToDeal(dealDto.tags, dealId, userId);

                // The commit happens only after associations, contacts and tags are all written.
                // An exception from any of those helpers goes to the catch block and rolls back
                // every earlier save.
                await transaction.CommitAsync();

                // Log the deal update
                await _logService.CreatDealLog(getUserId, existingDeal.Id, $"<div><div>Deal updated</div><div style='font-weight: 600;'>{WebUtility.HtmlEncode(existingDeal.Name)}</div></div>");
                response.StatusCode = 200;
                response.Message = "Deal updated successfully!";
                return response;
            }
            catch(Exception ex)
            {
                // Every exception inside the try block ends here as a 500. The inner exception's
                // message is preferred because database errors usually wrap the provider's
                // message, and the outer message is used when there is none.
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }
    }
}
