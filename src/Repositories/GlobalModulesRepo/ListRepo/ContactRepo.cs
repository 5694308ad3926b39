/*
 * Creates a contact and its custom-field values for the caller's parent account, all inside one
 * database transaction. AddContact rejects requests that name both teams and users, then rejects
 * duplicates by email or phone within that account. It then checks every submitted custom field
 * against its stored definition, gathering messages per field name. If any check fails, the
 * transaction is rolled back and a ValidationErrorResponse is returned. Otherwise the contact, its
 * field values, team or user links and a log entry are saved and committed. The private static
 * helpers at the end do the format checks on date, time, email and percentage values.
 */
using System.Data;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Utils.Enums.CustomFields;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using System.Runtime.ConstrainedExecution;
using syreren.Utils.Enums.ContactEnums;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.Mails;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.Services.Global;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        /// <summary>
        /// Every query and insert in AddContact goes through this context, including the
        /// transaction it opens.
        /// </summary>
        private readonly syreren.Configurations.DatabaseContext _context;
        private readonly ILogger<ContactRepo> _logger;
        /// <summary>
        /// Supplies the caller's id, which AddContact uses to find the owning parent account and
        /// possibly to link the caller to the new contact.
        /// </summary>
        private readonly IJwtToken _jwt;
        private readonly IMailSender _mail;
        private readonly IGoogleCloudStorageService _storageService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly EmailService _emailService;
        private readonly ITimezoneHelper _timezoneHelper;

        /// <summary>
        /// Stores the injected services in the fields above; nothing else is set up here.
        /// </summary>
        public ContactRepo(syreren.Configurations.DatabaseContext dbContext, IJwtToken jwt, ILogger<ContactRepo> logger, IMailSender mail, IGoogleCloudStorageService storageService, Microsoft.Extensions.Configuration.IConfiguration configuration, EmailService emailService, ITimezoneHelper timezoneHelper)
        {
            _context = dbContext;
            _jwt = jwt;
            _logger = logger;
            _mail = mail;
            _storageService = storageService;
            _configuration = configuration;
            _emailService = emailService;
            _timezoneHelper = timezoneHelper;
        }

        /// <summary>
        /// Returns a ResponseType for conflicts, success and failures, but a
        /// ValidationErrorResponse when custom fields fail checks, hence the object return type.
        /// Teams and users are alternatives: a request carrying both is refused with 409 before
        /// anything else runs.
        /// </summary>
        public async Task<object> AddContact(AddContactDto contactDto)
        {
            syreren.Utils.ResponseTypes.ResponseType response = new syreren.Utils.ResponseTypes.ResponseType();
            
            // Validation: Check if both users and teams are provided
            if (contactDto.teamIds != null && contactDto.teamIds.Any() && 
                contactDto.userIds != null && contactDto.userIds.Any())
            {
                // This return happens before the transaction is opened, so nothing needs to be
                // rolled back.
                response.StatusCode = StatusCodes.Status409Conflict;
                response.Message = "You cannot specify both users and teams at the same time. Please select either users or teams, but not both.";
                return response;
            }
            
            // errorList is keyed by field name, so several failed checks on one field pile up
            // under one key, and two definitions sharing a name also share a key.
            var errorResponse = new ValidationErrorResponse();
            var errorList = new Dictionary<string, List<string>>();
            // The transaction spans the duplicate checks and every later SaveChangesAsync, so the
            // contact, its field values and its links become visible together only at the commit
            // near the end, and the catch can undo all of them.
            var transaction = await _context.Database.BeginTransactionAsync();
            try
            {
                // The caller's id drives ownership: the contact is stored under the parent account
                // that ExtractParentId resolves from it.
                var authUserId = _jwt.ExtractUserId();

                var authUser = await _context.Users.FindAsync(authUserId);
                var extractParentId = new ExtractParentId(_context);

                // Contacts belong to this parent id, not to the caller. The duplicate checks and
                // the UserId of the new row both use it, so users under the same parent share one
                // contact pool.
                var parentId = await extractParentId.GetParentIdAsync(authUserId);

                if (!string.IsNullOrEmpty(contactDto.email))
                {
                    var isEmailExist = _context.Contacts.Where(x => x.Email.ToLower() == contactDto.email.ToLower() && x.UserId == parentId).Any();
                    if (isEmailExist)
                    {
                        response.StatusCode = StatusCodes.Status409Conflict;
                        response.Message = "Contact already exist with the same email.";
                        return response;
                    }
                }

                if (!string.IsNullOrEmpty(contactDto.phone))
                {
                    // Phone numbers are compared exactly as given, with no trimming or
                    // normalising, so "0123" and "+0123" count as different numbers.
                    var isPhoneExist = _context.Contacts.Where(x => x.Phone == contactDto.phone && x.UserId == parentId).Any();
                    if (isPhoneExist)
                    {
                        response.StatusCode = StatusCodes.Status409Conflict;
                        response.Message = "Contact already exist with the same phone number.";
                        return response;
                    }
                }

                // IsActive starts true, and a null email stays null instead of being lowercased.
                var newContact = new Contact()
                {
                    OrganizationId = contactDto.organizationId,
                    FirstName = contactDto.firstName,
                    LastName = contactDto.lastName,
                    Email = contactDto.email != null ? contactDto.email.ToLower() : null,
                    Phone = contactDto.phone,
                    CountryCode = contactDto.countryCode,
                    Title = contactDto.title,
                    IsActive = true,
                    UserId = parentId
                };

                // Add only tracks the row; nothing is written until the SaveChangesAsync after
                // validation. If validation fails, the tracked row is never saved.
                _context.Contacts.Add(newContact);

                if (contactDto.CustomFields != null && contactDto.CustomFields.Count > 0) { 

                    // The submitted keys are ids of field definitions. All matching definitions
                    // are loaded in one query and then matched in memory for each entry.
                    var cfIds = contactDto.CustomFields.Select(x=> x.key).ToList();
                    var customFieldContact = await _context.CustomFieldContacts.Where(x => cfIds.Contains(x.Id)).ToListAsync();
                    foreach (var customFieldDto in contactDto.CustomFields)
                    {
                        // An entry whose key matches no definition gets no checks at all.
                        var customFieldContactValue = customFieldContact.FirstOrDefault(cfo => cfo.Id == customFieldDto?.key);
                        if (customFieldContactValue != null)
                        {
                            // fieldName becomes the key for this entry's messages in errorList.
                            var fieldName = customFieldContactValue.FieldName;

                            // Custom Validation
                            if (customFieldContactValue.IsRequired)
                            {
                                // A required field counts as missing when its value is null or
                                // empty. Whitespace-only values pass this check.
                                if (customFieldDto.value == null || customFieldDto.value == "") {
                                    if (errorList.ContainsKey(fieldName))
                                    {
                                        errorList[fieldName].Add(customFieldContactValue.FieldName + " field is required!");
                                    }
                                    else
                                    {
                                        errorList[fieldName] = new List<string> { customFieldContactValue.FieldName + " field is required!" };
                                    }
                                }
                            }

                            // Specific validation on the type
                            var customFieldTypes = customFieldContactValue.CustomFieldType;

                            // The checks below depend on the field's type, and for Date, Number
                            // and Time also on its SubType. A type or subtype without a case here
                            // is accepted without a format check.
                            if (customFieldTypes != null)
                            {
                                switch (customFieldTypes)
                                {
                                    case CustomFieldType.Url:
                                        // No specific validation for URL types at the moment
                                        break;
                                    case CustomFieldType.Checkbox:
                                        if (customFieldContactValue.IsRequired == true)
                                        {
                                            // The comparison ignores case, so "TRUE" passes, while
                                            // "false", "1" or "yes" on a required checkbox add the
                                            // "must be checked" message.
                                            if (customFieldDto.value.ToLower() != "true")
                                            {
                                                if (errorList.ContainsKey(fieldName))
                                                {
                                                    errorList[fieldName].Add(customFieldContactValue.FieldName + " must be checked!");
                                                }
                                                else
                                                {
                                                    errorList[fieldName] = new List<string> { customFieldContactValue.FieldName + " must be checked!" };
                                                }
                                            }
                                        }
                                        break;
                                    case CustomFieldType.Date:

                                        // Empty date values skip the format check. Whether they
                                        // are allowed is decided only by the required check above.
                                        if(customFieldDto.value != null && customFieldDto.value != "")
                                        {
                                            // A Date field with no SubType is stored without any
                                            // format check.
                                            if (customFieldContactValue.SubType != null)
                                            {
                                                switch (customFieldContactValue.SubType)
                                                {
                                                    case SubType.DatePicker:
                                                        DateTime validDatePicker;
                                                        // DatePicker values must match yyyy-MM-dd exactly; a
                                                        // value with a time part or slashes fails. The
                                                        // parsed date is not used, only the result.
                                                        var isDatePickerTrue = IsDateOnly(customFieldDto.value, out validDatePicker);
                                                        if (!isDatePickerTrue)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid date provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid date provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;
                                                    case SubType.DateAndTime:
                                                        DateTime validDateAndTime;
                                                        // DateAndTime values must be yyyy-MM-dd HH:mm:ss
                                                        // with a space separator and 24-hour time; a "T"
                                                        // separator or missing seconds fails.
                                                        var isDateAndTime = IsDateTime(customFieldDto.value, out validDateAndTime);
                                                        if (!isDateAndTime)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid datetime provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid datetime provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        break;

                                    case CustomFieldType.Email:
                                        // Email values are checked first and encrypted only
                                        // afterwards, so the format check always sees the plain
                                        // text.
                                        if (customFieldDto.value != null && customFieldDto.value != "")
                                        {
                                            if (!IsValidEmail(customFieldDto.value))
                                            {
                                                if (errorList.ContainsKey(fieldName))
                                                {
                                                    errorList[fieldName].Add("Invalid email provided for " + customFieldContactValue.FieldName + "!");
                                                }
                                                else
                                                {
                                                    errorList[fieldName] = new List<string> { "Invalid email provided for " + customFieldContactValue.FieldName + "!" };
                                                }
                                            }

                                            if (customFieldContactValue.IsEncrypted)
                                            {
                                                // The encrypted text replaces the value inside the
                                                // request object, which is why the storing loop
                                                // further down saves the encrypted form without
                                                // encrypting again. Encryption applies only to Email
                                                // fields in this method.
                                                customFieldDto.value = EncryptionHelper.Encrypt(customFieldDto.value);
                                            }
                                        }
                                        break;

                                    case CustomFieldType.Number:
                                        // Which number parser is used depends on SubType. For
                                        // example, "3000000000" fails Number, which uses int, but
                                        // passes LongNumber and Decimal.
                                        if(customFieldDto.value != null && customFieldDto.value != "")
                                        {
                                            if (customFieldContactValue.SubType != null)
                                            {
                                                switch (customFieldContactValue.SubType)
                                                {
                                                    case SubType.Number:
                                                        // int.TryParse uses the current culture and allows a
                                                        // leading sign and surrounding whitespace, so " -42
                                                        // " is accepted.
                                                        bool isNumber = int.TryParse(customFieldDto.value, out _);
                                                        if (!isNumber)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid number provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid number provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;
                                                    case SubType.LongNumber:
                                                        bool isLongNumber = long.TryParse(customFieldDto.value, out _);
                                                        if (!isLongNumber)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid Long Number provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid Long Number provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;
                                                    case SubType.Decimal:
                                                        // Decimal parsing also uses the current culture, so
                                                        // the accepted decimal separator depends on the
                                                        // server's culture settings.
                                                        bool isDecimal = decimal.TryParse(customFieldDto.value, out _);
                                                        if (!isDecimal)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid Decimal Number provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid Decimal Number provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;

                                                    case SubType.Percent:
                                                        // Percent accepts 0 to 100 with or without a
                                                        // trailing percent sign; see IsPercentage.
                                                        var isPercentage = IsPercentage(customFieldDto.value);
                                                        if (!isPercentage)
                                                        {
                                                            if (errorList.ContainsKey(fieldName))
                                                            {
                                                                errorList[fieldName].Add("Invalid Percentage provided for " + customFieldContactValue.FieldName + "!");
                                                            }
                                                            else
                                                            {
                                                                errorList[fieldName] = new List<string> { "Invalid Percentage provided for " + customFieldContactValue.FieldName + "!" };
                                                            }
                                                        }
                                                        break;
                                                }
                                            }
                                        }
                                        break;

                                    case CustomFieldType.Radio:
                                        // A required radio with an empty value is flagged here
                                        // with the same text the general required check uses.
                                        var isNotValidValue = customFieldContactValue.IsRequired && (customFieldDto.value == null || customFieldDto.value == "");
                                        if (isNotValidValue)
                                        {
                                            if (errorList.ContainsKey(fieldName))
                                            {
                                                errorList[fieldName].Add(customFieldContactValue.FieldName + " field is required!");
                                            }
                                            else
                                            {
                                                errorList[fieldName] = new List<string> { customFieldContactValue.FieldName + " field is required!" };
                                            }
                                        }
                                        break;
                                    case CustomFieldType.Tel:
                                        if (customFieldDto.value != null && customFieldDto.value != "")
                                        {
                                            // The length limit is measured on the parsed number,
                                            // not the raw text, so leading zeros and a plus sign
                                            // are not counted. "+0123" parses to 123, has length 3
                                            // and passes a limit of 3.
                                            if (long.TryParse(customFieldDto.value.ToString(), out long longNumber))
                                            {
                                                var length = $"{longNumber}".Length;
                                                // For example, with PhoneCharacterLength 10,
                                                // "12345678901" has 11 digits and fails, while a
                                                // 10-digit value passes.
                                                if (length > customFieldContactValue.PhoneCharacterLength)
                                                {
                                                    if (errorList.ContainsKey(fieldName))
                                                    {
                                                        errorList[fieldName].Add($"Character length must be less than {customFieldContactValue.PhoneCharacterLength} for {customFieldContactValue.FieldName}!");
                                                    }
                                                    else
                                                    {
                                                        errorList[fieldName] = new List<string> { $"Character length must be less than {customFieldContactValue.PhoneCharacterLength} for {customFieldContactValue.FieldName}!" };
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // This branch also catches digit strings too long
                                                // for a long, so they get the "must be a number"
                                                // message instead of the length message.
                                                if (errorList.ContainsKey(fieldName))
                                                {
                                                    errorList[fieldName].Add("The value for " + customFieldContactValue.FieldName + " must be a number!");
                                                }
                                                else
                                                {
                                                    errorList[fieldName] = new List<string> { "The value for " + customFieldContactValue.FieldName + " must be a number!" };
                                                }
                                            }
                                        }
                                        break;
                                    case CustomFieldType.Time:
                                        if(customFieldDto.value != null && customFieldDto.value != "")
                                        {
                                            // Unlike the Date and Number cases, SubType is not
                                            // checked for null here. A null or unmatched SubType
                                            // matches no case and the value passes unchecked.
                                            switch (customFieldContactValue.SubType)
                                            {
                                                case SubType.Hour:
                                                    var isHourValid = IsHour(customFieldDto.value);
                                                    if (!isHourValid)
                                                    {
                                                        if (errorList.ContainsKey(fieldName))
                                                        {
                                                            errorList[fieldName].Add("Not an valid hour provided for " + customFieldContactValue.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            errorList[fieldName] = new List<string> { "Not an valid hour provided for " + customFieldContactValue.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case SubType.HourMinute:
                                                    var isHourMinuteValid = IsHourMinute(customFieldDto.value);
                                                    if (!isHourMinuteValid)
                                                    {
                                                        if (errorList.ContainsKey(fieldName))
                                                        {
                                                            errorList[fieldName].Add("Not an valid hour and minutes provided for " + customFieldContactValue.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            errorList[fieldName] = new List<string> { "Not an valid hour and minutes provided for " + customFieldContactValue.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                                case SubType.HourMinuteSecond:
                                                    var isHourMinuteSecondValid = IsHourMinuteSecond(customFieldDto.value);
                                                    if (!isHourMinuteSecondValid)
                                                    {
                                                        if (errorList.ContainsKey(fieldName))
                                                        {
                                                            errorList[fieldName].Add("Not an valid hour and minutes and seconds provided for " + customFieldContactValue.FieldName + "!");
                                                        }
                                                        else
                                                        {
                                                            errorList[fieldName] = new List<string> { "Not an valid hour and minutes and seconds provided for " + customFieldContactValue.FieldName + "!" };
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                        break;

                                }
                            }
                        }
                    }
                }

                // All custom fields are checked before this point, so the caller gets every
                // failure at once instead of only the first.
                if (errorList.Any())
                {
                    // Rolling back here throws away the pending contact row, so a failed
                    // validation leaves no trace in the database.
                    await transaction.RollbackAsync();

                    errorResponse.Status = StatusCodes.Status400BadRequest;
                    // customFieldErrors tells the caller that Errors holds custom-field messages
                    // keyed by field name.
                    errorResponse.customFieldErrors = true;
                    errorResponse.title = "One or more validation errors occurred";
                    errorResponse.Errors = errorList;
                    return errorResponse;
                }

                // This loop covers every submitted entry, including ones whose key matched no
                // definition and so skipped validation. Values are stored as they now stand in the
                // request, with encrypted emails already replaced.
                if (contactDto.CustomFields != null)
                foreach (var customField in contactDto.CustomFields)
                {
                    var contactCustomField = new ContactCustomField();

                    // The contact's Id is read before any save. The one SaveChangesAsync below
                    // writes the contact and these rows together.
                    contactCustomField.ContactId = newContact.Id;
                    contactCustomField.CustomFieldContactId = customField.key;
                    contactCustomField.FieldValue = customField.value;

                    _context.ContactCustomFields.Add(contactCustomField);
                }

                // This writes the contact and its field values. They stay uncommitted until
                // CommitAsync, so a later failure in the team, user or log steps still undoes
                // them.
                await _context.SaveChangesAsync();

                // A caller acting under another account who gives no teams is added to the user
                // links, so they stay linked to the contact they created. Example: caller A,
                // parent P, no userIds, so userIds becomes [A]. When teams are given the caller is
                // not added, which keeps teams and users exclusive.
                if (authUserId != parentId && (contactDto.teamIds == null || !contactDto.teamIds.Any()))
                {
                    contactDto.userIds ??= new List<Guid>();
                    contactDto.userIds.Add(authUserId);
                }

                // Teams and users cannot both hold entries here: the check at the start refused
                // that, and the caller is only added when there are no teams. At most one of the
                // two linking blocks adds rows, though an empty list still runs its save.
                if (contactDto.teamIds != null)
                {
                    foreach (var teamId in contactDto.teamIds)
                    {
                        var contactTeam = new ContactTeam
                        {
                            ContactId = newContact.Id,
                            TeamId = teamId
                        };

                        _context.ContactTeams.Add(contactTeam);
                    }
                    // Teams are saved in one batch. A duplicate or unknown team id makes this
                    // throw, which lands in the catch and rolls back the whole contact.
                    await _context.SaveChangesAsync();
                }

                if (contactDto.userIds != null)
                {
                    foreach (var userId in contactDto.userIds)
                    {
                        var contactUser = new ContactUser
                        {
                            ContactId = newContact.Id,
                            UserId = userId
                        };

                        _context.ContactUsers.Add(contactUser);
                    }
                    // User links are saved in one batch, including the caller added above. A
                    // failure here rolls back everything through the catch.
                    await _context.SaveChangesAsync();
                }

                // The first and last names are HTML-encoded before being placed in the markup, so
                // characters such as < or & show as text in the log entry. The log is written
                // before the commit, so if it throws, the catch rolls back the contact too.
                await CreatContactLog(authUserId, newContact.Id, $"<div><div>Created new contact</div><div style='font-weight: 600;'>{System.Net.WebUtility.HtmlEncode(newContact.FirstName)} {System.Net.WebUtility.HtmlEncode(newContact.LastName)}</div></div>");

                // Only this commit makes the contact, values, links and log permanent. Every
                // earlier return, and the catch, leaves them uncommitted.
                await transaction.CommitAsync();
                response.StatusCode = 200;
                response.Message = "Contact created successfully";
                return response;
            }
            catch (Exception ex)
            {
                // Any exception after the transaction opens, whether from the database, the log
                // call or the checks, ends here: the work is rolled back and a 500 is returned.
                await transaction.RollbackAsync();
                response.StatusCode = 500;
                // The inner exception's message is preferred, since database errors usually carry
                // the useful detail there. Without one, the outer message is used.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }

        /// <summary>
        /// The format is exact and culture-invariant, so single-digit months or days, other
        /// separators, or trailing text all fail. The parsed date is returned through the out
        /// parameter.
        /// </summary>
        private static bool IsDateOnly(string input, out DateTime date)
        {
            // Define the expected date format
            string dateFormat = "yyyy-MM-dd";

            // Try parsing the input string with the expected format
            return DateTime.TryParseExact(input, dateFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);
        }

        /// <summary>
        /// This needs both date and time in the invariant yyyy-MM-dd HH:mm:ss form. HH is 24-hour,
        /// so hour 24 or a missing seconds part fails.
        /// </summary>
        private static bool IsDateTime(string input, out DateTime dateTime)
        {
            // Define the expected date-time format
            string dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

            // Try parsing the input string with the expected format
            return DateTime.TryParseExact(input, dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dateTime);
        }

        /// <summary>
        /// The check relies on MailAddress throwing FormatException for malformed text. Only that
        /// exception is caught, so callers pass it only non-empty values, as the Email case does.
        /// </summary>
        private bool IsValidEmail(string emailaddress)
        {
            try
            {
                // The constructed object is discarded; the call is only there to see whether
                // parsing throws. MailAddress also accepts forms with a display name, so such text
                // passes.
                var mail = new System.Net.Mail.MailAddress(emailaddress);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts a decimal from 0 to 100 inclusive, with an optional trailing percent sign and
        /// surrounding whitespace. For example, "45.5%" becomes "45.5" and passes, "150" fails on
        /// range, and "-1%" fails as negative.
        /// </summary>
        private static bool IsPercentage(string str)
        {
            // Check if the string is null or empty
            if (string.IsNullOrEmpty(str))
            {
                // Null or empty input is rejected here, before Trim is reached.
                return false;
            }

            // Remove leading/trailing whitespace and '%' sign
            string numberStr = str.Trim().TrimEnd('%');

            // Try to parse the numeric value
            bool isDecimal = decimal.TryParse(numberStr, out decimal number);

            // Check if the value is within the range [0, 100]
            return isDecimal && number >= 0 && number <= 100;
        }

        /// <summary>
        /// Accepts 0 to 23 written with one or two digits, so "7", "07" and "23" pass and "24" or
        /// "7:00" fail. The caller does not pass null, which Regex.IsMatch does not accept.
        /// </summary>
        public static bool IsHour(string timeString)
        {
            // Check if the time string matches the regex pattern for H or HH
            string pattern = @"^([01]?[0-9]|2[0-3])$";
            return Regex.IsMatch(timeString, pattern);
        }

        /// <summary>
        /// The hour may have one or two digits but the minutes must have exactly two: "9:05"
        /// passes, "09:5" and "24:00" fail.
        /// </summary>
        public static bool IsHourMinute(string timeString)
        {
            // Check if the time string matches the regex pattern for HH:mm
            string pattern = @"^([01]?[0-9]|2[0-3]):([0-5][0-9])$";
            return Regex.IsMatch(timeString, pattern);
        }

        /// <summary>
        /// This is the same as IsHourMinute with a two-digit seconds part from 00 to 59 added, so
        /// "23:59:59" passes and "23:59:60" fails.
        /// </summary>
        public static bool IsHourMinuteSecond(string timeString)
        {
            // Check if the time string matches the regex pattern for HH:mm:ss
            string pattern = @"^([01]?[0-9]|2[0-3]):([0-5][0-9]):([0-5][0-9])$";
            return Regex.IsMatch(timeString, pattern);
        }
    }
}
