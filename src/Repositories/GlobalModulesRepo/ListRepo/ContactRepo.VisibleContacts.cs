/*
 * Builds the contact list a user sees as ViewContactListDto objects and narrows it by date. Two
 * loaders query Contacts with organization, team links, user links and custom field values eagerly
 * loaded, differing only in which contacts match. Each then converts the entities' dates using the
 * timezone, date format and time format read from the JWT, and maps every contact to a DTO.
 * ApplyFilterOnContacts works in memory on such a mapped list, comparing createdAt or updatedAt
 * with today's date.
 */
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.Models;
using syreren.Utils.Helper.TimezoneHelpers;
using Microsoft.EntityFrameworkCore;
using CustomFieldOrganizationDto = syreren.DTO.CustomFieldOrganizationDto;

namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public partial class ContactRepo : IContactRepo
    {
        /// <summary>
        /// Chooses contacts by visibility. Team returns contacts linked to any of the user's teams
        /// or linked directly to the user. Every other VisibilityLevel value returns only direct
        /// links. Results are ordered by FirstName.
        /// </summary>
        private async Task<List<ViewContactListDto>> GetAllContactsForTeamsorSelf(Guid authUserId,
            Utils.Enums.RoleEnums.VisibilityLevel visibility)
        {
            try
            {
                // Both branches below replace this list, so it only gives the variable a typed
                // starting value.
                List<Contact> contacts = new List<Contact>();

                if (visibility == Utils.Enums.RoleEnums.VisibilityLevel.Team)
                {
                    // The team ids are loaded into a list first so the query below can use them in
                    // Contains. If the user belongs to no team, only the direct-link condition can
                    // match.
                    var TeamIds = await _context.UserTeams.Where(x => x.UserId == authUserId).Select(x => x.TeamId).ToListAsync();

                    // Load all contacts with their contact teams and users
                    contacts = await _context.Contacts
                        .AsNoTracking()
                        .Include(c => c.ContactTeams)
                        .Include(c => c.ContactUsers)
                        .Include(c => c.Organization)
                        .Include(x => x.ContactCustomFields)
                            .ThenInclude(ocf => ocf.CustomFieldContact)
                        .Where(c =>
                            // Contact is associated with one of the user's teams
                            c.ContactTeams.Any(ct => TeamIds.Contains(ct.TeamId)) ||
                            // Or contact is directly associated with the user
                            c.ContactUsers.Any(cu => cu.UserId == authUserId)
                        )
                    .OrderBy(c => c.FirstName)
                    .ToListAsync();
                }
                else
                {
                    // This branch covers every visibility value other than Team.
                    contacts = await _context.Contacts
                            .AsNoTracking()
                        .Include(c => c.ContactTeams)
                        .Include(c => c.ContactUsers)
                        .Include(c => c.Organization)
                        .Include(x => x.ContactCustomFields)
                            .ThenInclude(ocf => ocf.CustomFieldContact)

                        // Contact is directly associated with the user
                        .Where(c => c.ContactUsers.Any(cu => cu.UserId == authUserId))
                        .OrderBy(c => c.FirstName)
                        .ToListAsync();
                }




                // Apply timezone conversion after retrieving the data
                var userTimezone = _jwt.ExtractTimezone();
                // All three values come from the caller's token, not from the contact rows.
                var userDateFormat = _jwt.ExtractDateFormat();
                var userTimeFormat = _jwt.ExtractTimeFormat();

                // This runs on the loaded entities before mapping, because the DTOs copy
                // createdAt, updatedAt and the formatted date strings from them. The queries use
                // AsNoTracking, so any changes made here are not tracked by the context.
                contacts.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                // Manually map the contacts to DTOs
                var result = contacts.Select(c => new ViewContactListDto
                {
                    Id = c.Id,
                    firstName = c.FirstName,
                    lastName = c.LastName,
                    email = c.Email,
                    phone = c.Phone,
                    countryCode = c.CountryCode,
                    title = c.Title,
                    isActive = c.IsActive,
                    createdAt = c.CreatedAt,
                    updatedAt = c.UpdatedAt,
                    FormatedCreatedAt = c.FormattedCreatedAt,
                    FormatedUpdatedAt = c.FormattedUpdatedAt,
                    Organization = c.Organization == null ? null : new OrganizationMiniDto
                    {
                        Id = c.Organization.Id,
                        Name = c.Organization.Name,
                    },
                    teamIds = c.ContactTeams != null
                        ? c.ContactTeams.Select(x => x.TeamId).ToList()
                        : null,
                    userIds = c.ContactUsers != null
                        ? c.ContactUsers.Select(x => x.UserId).ToList()
                        : null,

                    CustomFields = c.ContactCustomFields.Select(ccf => new CustomFieldOrganizationDto()
                    {

                        fieldId = ccf.CustomFieldContact.Id,
                        id = ccf.Id,
                        FieldName = ccf.CustomFieldContact.FieldName,
                        CustomFieldType = ccf.CustomFieldContact.CustomFieldType?.ToString() ?? "",
                        SubType = ccf.CustomFieldContact.SubType?.ToString() ?? "",
                        IsEncrypted = ccf.CustomFieldContact.IsEncrypted,
                        FieldValue = ccf.FieldValue,
                        PhoneCharacterLength = ccf.CustomFieldContact.PhoneCharacterLength,
                        FieldMultiValue = ccf.CustomFieldContact.FieldMultiValue,
                        DefaultValue = ccf.CustomFieldContact.DefaultValue,
                        IsRequired = ccf.CustomFieldContact.IsRequired
                    }).ToList()
                }).ToList();

                // The list has one DTO per contact in FirstName order. A null ContactTeams or
                // ContactUsers collection gives a null id list rather than an empty one. A null
                // CustomFieldType or SubType becomes an empty string.
                return result;
            }
            catch (Exception)
            {
                // A bare throw rethrows the same exception with its original stack trace, so
                // callers see the same failure as they would without this block.
                throw;
            }

        }

        /// <summary>
        /// Matches contacts whose own UserId column equals parentId; the ContactUsers link table is
        /// not consulted. Includes, date conversion and mapping are the same as in
        /// GetAllContactsForTeamsorSelf.
        /// </summary>
        private async Task<List<ViewContactListDto>> GetAllContacts(Guid parentId)
        {
            try
            {
                var contacts = await _context.Contacts
                            .AsNoTracking()
                    .Include(c => c.Organization)
                    .Include(c => c.ContactTeams)
                    .Include(c => c.ContactUsers)
                    .Include(x => x.ContactCustomFields)
                            .ThenInclude(ocf => ocf.CustomFieldContact)

                    .Where(c => c.UserId == parentId)
                    .OrderBy(c => c.FirstName)
                    .ToListAsync();

                // Apply timezone conversion after retrieving the data
                var userTimezone = _jwt.ExtractTimezone();
                var userDateFormat = _jwt.ExtractDateFormat();
                var userTimeFormat = _jwt.ExtractTimeFormat();

                // Conversion must come before the projection below, because the projection reads
                // the converted and formatted dates.
                contacts.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                // Manually map the contacts to DTOs
                var result = contacts.Select(c => new ViewContactListDto
                {
                    Id = c.Id,
                    firstName = c.FirstName,
                    lastName = c.LastName,
                    email = c.Email,
                    phone = c.Phone,
                    countryCode = c.CountryCode,
                    title = c.Title,
                    isActive = c.IsActive,
                    createdAt = c.CreatedAt,
                    updatedAt = c.UpdatedAt,
                    FormatedCreatedAt = c.FormattedCreatedAt,
                    FormatedUpdatedAt = c.FormattedUpdatedAt,
                    Organization = c.Organization == null ? null : new OrganizationMiniDto
                    {
                        Id = c.Organization.Id,
                        Name = c.Organization.Name,
                    },
                    teamIds = c.ContactTeams != null
                        ? c.ContactTeams.Select(x => x.TeamId).ToList()
                        : null,
                    userIds = c.ContactUsers != null
                        ? c.ContactUsers.Select(x => x.UserId).ToList()
                        : null,

                    CustomFields = c.ContactCustomFields.Select(ccf => new CustomFieldOrganizationDto()
                    {

                        fieldId = ccf.CustomFieldContact.Id,
                        id = ccf.Id,
                        FieldName = ccf.CustomFieldContact.FieldName,
                        CustomFieldType = ccf.CustomFieldContact.CustomFieldType?.ToString() ?? "",
                        SubType = ccf.CustomFieldContact.SubType?.ToString() ?? "",
                        IsEncrypted = ccf.CustomFieldContact.IsEncrypted,
                        FieldValue = ccf.FieldValue,
                        PhoneCharacterLength = ccf.CustomFieldContact.PhoneCharacterLength,
                        FieldMultiValue = ccf.CustomFieldContact.FieldMultiValue,
                        DefaultValue = ccf.CustomFieldContact.DefaultValue,
                        IsRequired = ccf.CustomFieldContact.IsRequired
                    }).ToList()
                }).ToList();
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Filters an already mapped list in memory without touching the database. Any filter value
        /// not handled by the switch returns an empty list, because result starts empty and nothing
        /// replaces it.
        /// </summary>
        private async Task<List<ViewContactListDto>> ApplyFilterOnContacts(Utils.Enums.ContactEnums.ContactsFilterBy filter, List<ViewContactListDto> contactsQuery)
        {
            // DateTime.Today is the server clock's date at midnight. Every comparison below uses
            // only the date part of createdAt or updatedAt.
            var now = DateTime.Today;

            List<ViewContactListDto> result = new List<ViewContactListDto>();
            switch (filter)
            {

                case Utils.Enums.ContactEnums.ContactsFilterBy.NewLastWeek:

                    // Weeks run Monday to Sunday. On a Wednesday (DayOfWeek 3) the offset is -3 -
                    // 6 = -9, which lands on the Monday of the previous week. On a Sunday (0) the
                    // offset is -13, because that Sunday is treated as the last day of the current
                    // week.
                    var startOfLastWeek = now.Date.AddDays(-(int)now.DayOfWeek - (now.DayOfWeek == DayOfWeek.Sunday ? 13 : 6));
                    // Six days after that Monday is the previous week's Sunday. The range in the
                    // next line includes both ends.
                    var endOfLastWeek = startOfLastWeek.AddDays(6);
                    result = contactsQuery.Where(x => x.createdAt.Date >= startOfLastWeek && x.createdAt.Date <= endOfLastWeek).ToList();
                    break;

                case Utils.Enums.ContactEnums.ContactsFilterBy.NewThisWeek:

                    // Goes back to this week's Monday. On a Wednesday the offset is -3 + 1 = -2.
                    // On a Sunday it is -6. There is no upper bound, so future-dated contacts are
                    // included as well.
                    var startOfThisWeek = now.Date.AddDays(-(int)now.DayOfWeek + (now.DayOfWeek == DayOfWeek.Sunday ? -6 : 1));
                    result = contactsQuery.Where(x => x.createdAt.Date >= startOfThisWeek).ToList();
                    break;

                case Utils.Enums.ContactEnums.ContactsFilterBy.RecentlyCreatedContacts:

                    // Because now is today at midnight, this keeps contacts created today, plus
                    // any with a later date.
                    result = contactsQuery.Where(x => x.createdAt.Date >= now).ToList();
                    break;

                case Utils.Enums.ContactEnums.ContactsFilterBy.RecentlyModifiedContacts:

                    // Same cut-off as the previous case, applied to updatedAt instead of
                    // createdAt.
                    result = contactsQuery.Where(x => x.updatedAt.Date >= now).ToList();
                    break;

                case Utils.Enums.ContactEnums.ContactsFilterBy.AllContacts:

                    // Returns the very same list instance that was passed in, not a copy, so
                    // changes to the result also change the input.
                    result = contactsQuery;
                    break;

            }
            return result;
        }
    }
}
