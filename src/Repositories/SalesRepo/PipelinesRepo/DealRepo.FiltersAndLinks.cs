/*
 * Supports the deal repository with query filtering, string-format checks and writes that maintain
 * a deal's closing date, tags, contacts, teams, users and display-field settings.
 * ApplyDealFilterBy narrows a deal query by closing month and by ownership or team membership,
 * awaiting a team lookup only for the team-based cases. The static checkers test strings against
 * fixed date, time, hour and percentage patterns, and IsValidEmail relies on MailAddress parsing.
 * All writes go through the shared _db context: the tag and contact Update methods delete the
 * deal's existing link rows and save before inserting the new set, while AddTagsToDeal and
 * UpdateDealTeamsAndUsers only insert.
 */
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
using System.Linq;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Utils.TokenClaims;
using syreren.DTO.Global.ListDto.OrganizationDtos;
using syreren.Utils.Helper;
using syreren.Utils.Enums;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Sales.PipelineDto.DealTag;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class DealRepo : IDealRepo
    {
        /// <summary>
        /// Returns the query narrowed by the chosen filter; a null filter, DealFilterBy.All or an
        /// enum value with no case returns it unchanged. The team-based cases await a database
        /// read, which is why the method is async.
        /// </summary>
        private async Task<IQueryable<Deal>> ApplyDealFilterBy(IQueryable<Deal> deals, DealFilterBy? filter, Guid userId, Guid parentId)
        {
            // Convert all deal dates to local time
            deals.Where(d => d.ClosingDate != null).ToList().ForEach(d =>
            {
                // The deals are loaded into memory here, and each loaded entity gets its
                // ClosingDate overwritten with the value converted to the timezone taken from the
                // JWT.
                d.ClosingDate = _timezone.ConvertToLocalTime(d.ClosingDate, _jwtToken.ExtractTimezone());
            });

            // Calculate date boundaries for next month and this month
            DateTime nextMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
            // Boundaries come from the server clock via DateTime.Now. AddMonths handles the year
            // rollover, so in December nextMonthStart is January 1 of the next year, and
            // AddMonths(1).AddDays(-1) lands on the month's last day, such as April 30 or February
            // 28/29.
            DateTime nextMonthEnd = nextMonthStart.AddMonths(1).AddDays(-1);
            // For a current month like March, thisMonthStart is March 1 and thisMonthEnd is March
            // 31.
            DateTime thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            DateTime thisMonthEnd = thisMonthStart.AddMonths(1).AddDays(-1);

            // Apply filter based on DealFilterBy enum
            if (filter.HasValue)
            {
                switch (filter.Value)
                {
                    case DealFilterBy.All:
                        // No filtering, return all deals
                        break;

                    case DealFilterBy.ClosingNextMonth:
                        // Filter deals closing in the next month
                        deals = deals.Where(d => d.ClosingDate.Date >= nextMonthStart.Date && d.ClosingDate.Date <= nextMonthEnd.Date);
                        break;

                    case DealFilterBy.ClosingThisMonth:
                        // Filter deals closing in the current month
                        deals = deals.Where(d => d.ClosingDate.Date >= thisMonthStart.Date && d.ClosingDate.Date <= thisMonthEnd.Date);
                        break;

                    // Ownership is decided one of two ways: the parent account matches on
                    // Deal.UserId, while any other user matches through a direct DealUsers link or
                    // through one of their teams.
                    case DealFilterBy.MyDeals:
                        // If userId is equal to parentId, return the deals owned by the parent user
                        if (userId == parentId)
                        {
                            deals = deals.Where(d => d.UserId == parentId);
                        }
                        else
                        {
                            // The user's team ids are materialised first so the following Where
                            // can test membership against a plain list; a user in no teams matches
                            // only through DealUsers.
                            List<Guid> TeamIds = await _db.UserTeams.Where(x => x.UserId == userId).Select(x => x.TeamId).ToListAsync();
                            // Filter deals with users who have the specified userId
                            deals = deals.Where(d => d.DealUsers.Any(du => du.UserId == userId) || d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId)));

                        }

                        break;

                    case DealFilterBy.MyDealsClosingNextMonth:
                        // If userId is equal to parentId, return the deals owned by the parent user
                        if (userId == parentId)
                        {
                            // Same ownership rule as MyDeals combined with the next-month range;
                            // both conditions must hold.
                            deals = deals.Where(d => d.UserId == parentId && d.ClosingDate.Date >= nextMonthStart.Date && d.ClosingDate.Date <= nextMonthEnd.Date);
                        }
                        else
                        {
                            List<Guid> TeamIds = await _db.UserTeams.Where(x => x.UserId == userId).Select(x => x.TeamId).ToListAsync();
                            // Filter deals with users who have the specified userId
                            deals = deals.Where(d => (d.DealUsers.Any(du => du.UserId == userId) || d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId))) && d.ClosingDate.Date >= nextMonthStart.Date && d.ClosingDate.Date <= nextMonthEnd.Date);

                        }
                        break;
                }
            }
            return deals;
        }

        /// <summary>
        /// Accepts only the exact year-month-day form with dashes under the invariant culture; a
        /// value with a time part or surrounding whitespace fails, and date is left as default.
        /// </summary>
        private static bool IsDateOnly(string input, out DateTime date)
        {
            // List of supported formats
            string[] formats = { "yyyy-MM-dd" };

            // Try parsing the input with each format
            return DateTime.TryParseExact(input, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
        }

        /// <summary>
        /// Needs a space-separated 24-hour time with seconds; a value missing the seconds or using
        /// a T separator fails.
        /// </summary>
        private static bool IsDateTime(string input, out DateTime dateTime)
        {
            // List of supported formats
            string[] formats = { "yyyy-MM-dd HH:mm:ss" };

            // Try parsing the input with each format
            return DateTime.TryParseExact(input, formats, CultureInfo.InvariantCulture, DateTimeStyles.None, out dateTime);
        }

        private bool IsValidEmail(string emailaddress)
        {
            try
            {
                // The MailAddress constructor does the validation, so forms it accepts, such as a
                // display name with an address in angle brackets, count as valid. Only
                // FormatException is turned into false; any other exception from the constructor
                // reaches the caller.
                var address = new System.Net.Mail.MailAddress(emailaddress);
                return true; // Email address is valid
            }
            catch (FormatException)
            {
                return false; // Email address is invalid
            }
        }

        private static bool IsPercentage(string str)
        {
            // Check if the string is null or empty
            if (string.IsNullOrEmpty(str))
            {
                // Null or empty is rejected before trimming; a whitespace-only string reaches
                // TryParse and fails there.
                return false;
            }

            // Remove any leading or trailing whitespace
            str = str.Trim();

            // Remove the percentage sign
            str = str.TrimEnd('%');

            // Try to parse the remaining string as a decimal
            bool result = decimal.TryParse(str, out decimal value);

            // Check if the parsed value is between 0 and 100
            return result && value >= 0 && value <= 100;
        }

        public static bool IsHour(string timeString)
        {
            // Define the regex for hh format
            string hourPattern = @"^([01]?[0-9]|2[0-3])$";

            // Check if the input matches the hh format
            return Regex.IsMatch(timeString, hourPattern);
        }

        public static bool IsHourMinute(string timeString)
        {
            // Define the regex for hh:mm format
            string hourMinutePattern = @"^([01]?[0-9]|2[0-3]):([0-5][0-9])$";

            // Check if the input matches the hh:mm format
            return Regex.IsMatch(timeString, hourMinutePattern);
        }

        public static bool IsHourMinuteSecond(string timeString)
        {
            // Define the regex for hh:mm:ss format
            string hourMinuteSecondPattern = @"^([01]?[0-9]|2[0-3]):([0-5][0-9]):([0-5][0-9])$";

            // Check if the input matches the hh:mm:ss format
            return Regex.IsMatch(timeString, hourMinuteSecondPattern);
        }

        /// <summary>
        /// Stores the given value as the closing date with no timezone conversion.
        /// </summary>
        public async Task<ResponseType> UpdateDealDate(Guid dealId, DateTime datetime)
        {
            ResponseType response = new ResponseType();
            try
            {
                var deal = await _db.Deals
                .Where(d => d.Id == dealId)
                .FirstOrDefaultAsync();

                // A missing deal is skipped silently, and the method still reports success.
                if (deal != null)
                {
                    deal.ClosingDate = datetime;
                    _db.Deals.Update(deal);
                    await _db.SaveChangesAsync();
                }

                response.StatusCode = SyreRenConstants.Status200Success;
                response.Message = "Deal updated successfully.";
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                // The inner exception's message is preferred because database errors surfaced by
                // SaveChanges are usually wrapped in an outer exception.
                response.Message = e.InnerException?.Message ?? e.Message;
            }

            return response;
        }

        private async Task AddTagsToDeal(IList<ListOfTags> tags, Guid dealId, Guid userId)
        {
            // A null or empty list makes no database call at all.
            if (tags != null && tags.Any())
            {
                foreach (var tag in tags)
                {
                    // A non-empty Id is linked as given without checking that the tag exists; an
                    // empty Id means a tag to create from its name.
                    if (tag.Id != Guid.Empty)
                    {
                        // Use existing tag
                        var existingDealTag = new DealTag
                        {
                            TagId = tag.Id,
                            DealId = dealId
                        };
                        _db.DealTags.Add(existingDealTag);
                    }
                    else
                    {
                        // Create new tag
                        var newTag = new Tag
                        {
                            Name = tag.Name,
                            UserId = userId
                        };
                        _db.Tags.Add(newTag);

                        // Reads newTag.Id right after Add, so the link relies on the key being
                        // assigned when the tag starts being tracked.
                        var newDealTag = new DealTag
                        {
                            TagId = newTag.Id,
                            DealId = dealId
                        };
                        _db.DealTags.Add(newDealTag);
                    }
                }
                // All new tags and links are saved together in one call.
                await _db.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Replaces the deal's whole tag set; tags must be non-null, and an empty list leaves the
        /// deal with no tags. Only DealTag link rows are removed, not the Tag records.
        /// </summary>
        private async Task UpdateTagsToDeal(IList<ListOfTags> tags, Guid dealId, Guid userId)
        {
            // Remove existing tags for the deal
            var existingDealTags = await _db.DealTags
                .Where(x => x.DealId == dealId)
                .ToListAsync();
            _db.RemoveRange(existingDealTags);
            // The deletions are saved before the inserts, so the removal is committed even if the
            // later insert fails.
            await _db.SaveChangesAsync();

            // Add new tags for the deal
            foreach (var tag in tags)
            {
                if (tag.Id != Guid.Empty)
                {
                    // Use existing tag
                    var existingDealTag = new DealTag
                    {
                        TagId = tag.Id,
                        DealId = dealId
                    };
                    _db.DealTags.Add(existingDealTag);
                }
                else
                {
                    // Create new tag
                    var newTag = new Tag
                    {
                        Name = tag.Name,
                        UserId = userId,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _db.Tags.Add(newTag);

                    var newDealTag = new DealTag
                    {
                        TagId = newTag.Id,
                        DealId = dealId,
                        UpdatedAt = DateTime.UtcNow
                    };
                    _db.DealTags.Add(newDealTag);
                }
            }
            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Replaces the deal's contact links with contactIds; an empty list removes every contact
        /// from the deal.
        /// </summary>
        private async Task UpdateDealContacts(Guid dealId, IList<Guid> contactIds)
        {
            // Remove existing contacts for the deal
            var existingContacts = await _db.ContactDeals
                .Where(x => x.DealId == dealId)
                .ToListAsync();
            _db.ContactDeals.RemoveRange(existingContacts);
            await _db.SaveChangesAsync();
            // Add new contacts for the deal
            var newContacts = contactIds.Select(contactId => new ContactDeal
            {
                DealId = dealId,
                ContactId = contactId
            }).ToList();
            _db.ContactDeals.AddRange(newContacts);

            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// Only adds team and user links and never removes existing ones; a null or empty list
        /// skips that half, and each half saves separately.
        /// </summary>
        private async Task UpdateDealTeamsAndUsers(Guid dealId, IList<Guid> teamIds, IList<Guid> userIds)
        {
            if (teamIds != null && teamIds.Any())
            {
                foreach (var teamId in teamIds)
                {
                    var dealTeam = new DealTeam
                    {
                        DealId = dealId,
                        TeamId = teamId
                    };
                    _db.DealTeams.Add(dealTeam);
                }
                await _db.SaveChangesAsync();
            }
            if (userIds != null && userIds.Any())
            {
                foreach (var userId in userIds)
                {
                    var dealUser = new DealUser
                    {
                        DealId = dealId,
                        UserId = userId
                    };
                    _db.DealUsers.Add(dealUser);
                }
                await _db.SaveChangesAsync();
            }
        }

        public async Task<ResponseType> UpdateDealDisplayFields(List<UpdateDisplayFields> dto)
        {
            // Entries whose FieldId matches no stored display field are ignored.
            var ids = dto.Select(x => x.FieldId).ToList();
            var displayFields = await _db.DealDisplayFields.Where(x => ids.Contains(x.Id)).ToListAsync();
            if (displayFields.Any())
            {
                // Duplicate FieldId values in dto make ToDictionary throw, so each field must
                // appear at most once.
                var dict = dto.ToDictionary(x => x.FieldId);
                foreach (var d in displayFields)
                {
                    if (dict.TryGetValue(d.Id, out var f))
                    {
                        d.IsDisplayed = f.IsDisplayed;
                        d.Index = f.Index;
                        _db.DealDisplayFields.Update(d);
                    }
                }
                await _db.SaveChangesAsync();
            }
            // Success is returned even when no fields matched and nothing was saved.
            return new ResponseType()
            {
                StatusCode = SyreRenConstants.Status200Success,
                Message = "Fields updated successfully."
            };
        }

    }

}
