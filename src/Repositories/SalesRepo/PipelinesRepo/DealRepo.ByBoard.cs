/*
 * Builds one page of deal cards for a single pipeline board, as seen by the calling user. The
 * claims in the token decide the owning parent account, the visibility level, and the currency,
 * timezone and date formats used for display. The query is built in stages, each narrowing it
 * further: owner scope, visibility, optional text search, the filter-by option, then the activity
 * bucket. It is then projected into board DTOs, sorted and paged. Any exception becomes a 500
 * response carrying the exception message, so callers always get a response object back.
 */
using System.Net;
using AutoMapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Models;
using syreren.Utils.Enums;
using RoleEnums = syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Extensions;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Azure.Core;
using Microsoft.Extensions.Logging;
using syreren.Services.Sales;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class DealRepo : IDealRepo
{
    /// <summary>
    /// filterBy must be a DealFilterBy member name. searchBy is matched only against the exact
    /// lowercase keys below, and activityType selects one of the activity buckets; an unrecognised
    /// searchBy or activityType adds no extra filter.
    /// </summary>
    public async Task<DynamicResponseType<PaginatedResult<PipelineBoardDeals>>> GetDealsByBoardAsync(Guid boardId,
        DealFilterEntity filter,
        string activityType, string filterBy = "All", string? searchQuery = null, string? searchBy = null)
    {
        // The same response object is returned from both the success path and the catch block;
        // only its status, message and data differ.
        var response = new DynamicResponseType<PaginatedResult<PipelineBoardDeals>>();
        try
        {
            // The timezone, date and time formats read here are reused throughout the projection,
            // so every formatted date reflects the caller's own settings.
            var currency = _jwt.ExtractCurrency();
            var timezone = _jwt.ExtractTimezone();
            var userDateFormat = _jwt.ExtractDateFormat();
            var userTimeFormat = _jwt.ExtractTimeFormat();
            var authUserId = _jwt.ExtractUserId();
            // Every deal returned must belong to this parent id, whichever visibility branch runs
            // afterwards.
            var parentId = await new ExtractParentId(_context).GetParentIdAsync(authUserId);
            var visibilityLevel =
                await new GetVisibilityLevel(_context).GetVisibilityAsync(authUserId, "Deals");

            // The many collection includes are loaded read-only and split into separate SQL
            // queries, which avoids one large cartesian join across activities, teams, users,
            // contacts, reasons and tags.
            var query = _context.Deals
                .Include(d => d.Activities!)
                .ThenInclude(a => a.ActivityStatus)
                .Include(d => d.Board)
                .Include(d => d.DealTeams!)
                .ThenInclude(dt => dt.Team)
                .Include(d => d.DealUsers!)
                .ThenInclude(du => du.User)
                .Include(d => d.ContactDeals!)
                .ThenInclude(cd => cd.Contact)
                .Include(d => d.Organization)
                .Include(d => d.DealReasons!)
                .ThenInclude(d => d.Reason)
                .Include(query => query.DealReasons!)
                .ThenInclude(query => query.ReasonRemark)
                .Include(d => d.DealTags!)
                .ThenInclude(d => d.Tag)
                .AsNoTracking()
                .AsSplitQuery()
                .Where(p => p.UserId == parentId);

            // The account owner and users with full visibility see every deal on the board,
            // team-level users see team-related deals, and everyone else sees only deals they are
            // assigned to.
            if (parentId == authUserId || visibilityLevel == RoleEnums.VisibilityLevel.All)
            {
                query = query.Where(d => d.UserId == parentId && d.BoardId == boardId);
            }
            else if (visibilityLevel == RoleEnums.VisibilityLevel.Team)
            {
                // If the user belongs to no team, both lists come back empty, so only deals
                // directly assigned to the user can match in this branch.
                var userTeamIds = await _context.UserTeams
                    .Where(x => x.UserId == authUserId)
                    .Select(x => x.TeamId)
                    .ToListAsync();

                // This list contains every member of the user's teams, including the user. A deal
                // assigned to a teammate therefore qualifies even if it has no team link.
                var userWithTeamUserIds = await _context.UserTeams
                    .Where(ut => userTeamIds.Contains(ut.TeamId))
                    .Select(ut => ut.UserId)
                    .Distinct()
                    .ToListAsync();

                query = query
                    .Where(d => (d.DealTeams!.Any(dt => userTeamIds.Contains(dt.TeamId)) ||
                                 d.DealUsers!.Any(du => du.UserId == authUserId) ||
                                 d.DealUsers!.Any(du => userWithTeamUserIds.Contains(du.UserId))) &&
                                d.BoardId == boardId);
            }
            else
            {
                query = query.Where(d => d.DealUsers!.Any(du => du.UserId == authUserId) && d.BoardId == boardId);
            }

            if (!string.IsNullOrEmpty(searchQuery))
            {
                // Both the search text and each compared column are lowercased, so matching is a
                // case-insensitive substring test.
                searchQuery = searchQuery.ToLower();

                switch (searchBy)
                {
                    case "dealname":
                        query = query.Where(d => d.Name.ToLower().Contains(searchQuery));
                        break;
                    case "tags":
                        query = query.Where(d =>
                            d.DealTags!.Any(tag => tag.Tag!.Name.ToLower().Contains(searchQuery)));
                        break;
                    case "organizationname":
                        query = query.Where(d =>
                            d.Organization != null && d.Organization.Name.ToLower().Contains(searchQuery));
                        break;
                    // First and last name are joined with a space before matching, so searching "n
                    // sm" finds a contact named John Smith.
                    case "contactname":
                        query = query.Where(d =>
                            d.ContactDeals.Any(cd =>
                                cd.Contact != null &&
                                (cd.Contact.FirstName + " " + cd.Contact.LastName).ToLower().Contains(searchQuery)));
                        break;
                    case "assignedto":
                        query = query.Where(d =>
                            d.DealUsers != null && d.DealUsers.Any(du => du.User.Name.ToLower().Contains(searchQuery)));
                        break;
                }
            }

            var localNow = _timezone.ConvertToLocalTime(DateTime.UtcNow, _jwt.ExtractTimezone());

            // Enum.Parse throws on a value that is not a DealFilterBy name; the catch block then
            // turns that into a 500 with the exception's message.
            query = await ApplyDealFilterBy(query, Enum.Parse<DealFilterBy>(filterBy), authUserId, parentId);

            // "all" and the default case only repeat the board condition that the visibility
            // branch already applied.
            switch (activityType)
            {
                case "all":
                    query = query.Where(d => d.BoardId == boardId);
                    break;

                // Only deals on boards not named Won or Loss are kept, so this bucket is empty
                // when the requested board has one of those names. A deal matches if it has an
                // activity dated today (UTC) with either no end time or an end time still ahead of
                // now. Example: at 14:30 UTC, an end time of 14:45 matches, but 14:30 does not,
                // because the minutes must be strictly greater.
                case "today-activities":
                    query = query.Where(d =>
                        d.BoardId == boardId &&
                        d.Board.Name != "Won" &&
                        d.Board.Name != "Loss" &&
                        d.Activities != null &&
                        // Date condition - but handle null EndTime
                        (
                            // Activities with EndTime: check date and endtime
                            (d.Activities.Any(a =>
                                a.Date.Date == DateTime.UtcNow.Date &&
                                a.EndTime.HasValue &&
                                (a.EndTime.Value.Hour > DateTime.UtcNow.Hour ||
                                 (a.EndTime.Value.Hour == DateTime.UtcNow.Hour &&
                                  a.EndTime.Value.Minute > DateTime.UtcNow.Minute)))) ||
                             (d.Activities.Any(a => a.Date.Date == DateTime.UtcNow.Date && !a.EndTime.HasValue)))
                    );
                    break;

                // Keeps only deals that have no activities at all, again excluding boards named
                // Won or Loss.
                case "without-activities":
                    query = query.Where(d =>
                        d.BoardId == boardId &&
                        d.Board.Name != "Won" &&
                        d.Board.Name != "Loss" &&
                        !d.Activities.Any());
                    break;

                // A deal is overdue when it has a non-closed activity with a status that is either
                // dated before today, or dated today with an end time already passed. Example: at
                // 14:30 UTC, a today activity ending 14:29 counts but one ending 14:30 does not.
                // Activities without an end time count only from the following day.
                case "overdue":
                    query = query.Where(d =>
                        d.BoardId == boardId &&
                        d.Board.Name != "Won" &&
                        d.Board.Name != "Loss" &&
                        d.Activities != null &&
                        d.Activities.Any(a =>
                            a.ActivityStatus != null &&
                            a.ActivityStatus.StatusType != ActivityStatusType.Closed &&
                            (
                                // If activity has EndTime, check if it's past
                                (
                                    a.EndTime.HasValue &&
                                    (
                                        a.Date.Date < DateTime.UtcNow.Date ||
                                        (a.Date.Date == DateTime.UtcNow.Date &&
                                         (a.EndTime.Value.Hour < DateTime.UtcNow.Hour ||
                                          (a.EndTime.Value.Hour == DateTime.UtcNow.Hour &&
                                           a.EndTime.Value.Minute < DateTime.UtcNow.Minute)))
                                    )
                                )
                                ||
                                // If activity has no EndTime, only check date
                                (
                                    !a.EndTime.HasValue &&
                                    a.Date.Date < DateTime.UtcNow.Date
                                )
                            )
                        )
                    );
                    break;

                default:
                    query = query.Where(d => d.BoardId == boardId);
                    break;
            }

            // Each deal is projected into a board card. Amount is prefixed with currency[0]. Dates
            // are converted to the user's timezone and formatted. DealReason is the reason with
            // the latest CreatedAt. LatestActivity looks only at the newest activity by CreatedAt:
            // it yields null when that activity's status type is 0, rather than falling back to
            // older activities. lastActivityTime comes from the activity with the latest
            // UpdatedAt, because the second OrderByDescending replaces the first ordering. Cards
            // are sorted by Index descending, then CreatedAt descending, before paging.
            var paginatedDeals = await query.Select(d => new PipelineBoardDeals
                {
                    Id = d.Id,
                    Index = d.Index,
                    Name = d.Name,
                    Description = d.Description,
                    Amount = d.Amount != null ? string.Format("{0} {1}", currency[0], d.Amount) : null,
                    ClosingDate =
                        _timezone.ConvertToLocalTime(d.ClosingDate, _jwt.ExtractTimezone())
                            .ToString(userDateFormat),
                    CreatedAt = d.CreatedAt,
                    UpdatedAt = d.UpdatedAt,
                    FormattedCreatedAt =
                        _timezone.ConvertToLocalTime(d.CreatedAt, _jwt.ExtractTimezone()).ToString(
                            userDateFormat + " " + userTimeFormat),
                    FormattedUpdatedAt =
                        _timezone.ConvertToLocalTime(d.UpdatedAt, _jwt.ExtractTimezone()).ToString(
                            userDateFormat + " " + userTimeFormat),
                    Tags = d.DealTags != null
                        ? string.Join(", ", d.DealTags.Select(x => x.Tag.Name).ToList())
                        : "",
                    Contacts = d.ContactDeals != null && d.ContactDeals.Any()
                        ? string.Join(", ", d.ContactDeals.Select(x => x.Contact.FirstName).ToList())
                        : "",
                    ContactsList = d.ContactDeals != null ? d.ContactDeals.Select(cd => new DealContactResponseDto
                    {
                        Id = cd.Contact.Id,
                        Name =
                            string.Format("{0} {1}", cd.Contact.FirstName,
                                cd.Contact.LastName != null ? cd.Contact.LastName : "")
                    }).ToList() : null,
                    DealReason = d.DealReasons != null
                        ? d.DealReasons.Select(r => new GetDealReasonDto
                        {
                            Id = r.ReasonId,
                            Title = r.Reason.Title,
                            RemarkId = r.ReasonRemarkId,
                            RemarkName = r.ReasonRemark.Remarks,
                            CreatedAt = r.CreatedAt,
                        }).OrderBy(r => r.CreatedAt).LastOrDefault()
                        : null,
                    Organization = d.Organization != null ? d.Organization.Name : null,
                    Teams = d.DealTeams != null ? string.Join(", ", d.DealTeams.Select(x => x.Team.Name).ToList()) : "",
                    Users = (d.DealUsers != null) ? string.Join(", ", d.DealUsers.Select(x => x.User.Name).ToList()) : "",
                    UsersList = (d.DealUsers != null) ? d.DealUsers.Select(du => new GetDealUserResponseDto
                    {
                        Id = du.User.Id,
                        Name = du.User.Name
                    }).OrderBy(u => u.Name).ToList() : null,
                    TeamsList = (d.DealTeams != null) ? d.DealTeams.Select(dt => new GetDealTeamResponseDto
                    {
                        Id = dt.Team.Id,
                        Name = dt.Team.Name
                    }).OrderBy(u => u.Name).ToList() : null,
                    LatestActivity = d.Activities
                        .OrderByDescending(x => x.CreatedAt)
                        .Select(x => new { Activity = x, StatusType = x.ActivityStatus.StatusType })
                        .Select(x =>
                            ((int)x.StatusType == 0 || (int?)x.StatusType == null)
                                ? null
                                : new LatestActivityDto
                                {
                                    Name = x.Activity.Name,
                                    StartDate = x.Activity.Date,
                                    StartTime = x.Activity.StartTime,
                                    Status = x.Activity.ActivityStatus.Name,
                                    TimeRemaining =
                                        (int)x.Activity.ActivityStatus.StatusType == 1
                                            ? GetLastActivityStatusText(d, _timezone, timezone).Item1
                                            : "No Activity",
                                }).FirstOrDefault(),
                    lastActivityTime = (d.Activities.Count > 0)
                        ? (DateTime?)_timezone.ConvertToLocalTime(d.Activities
                            .OrderByDescending(query => query.CreatedAt)
                            .OrderByDescending(query => query.UpdatedAt)
                            .Select(x => x.CreatedAt)
                            .FirstOrDefault(), _jwt.ExtractTimezone())
                        : null,
                    lastActivityText = GetLastActivityStatusText(d, _timezone, timezone).Item1,
                    lastActivityTextKey = GetLastActivityStatusText(d, _timezone, timezone).Item2,
                })
                .OrderByDescending(d => d.Index)
                .ThenByDescending(query => query.CreatedAt)
                .ToPageAsync(filter.PageSize, filter.PageNumber);

            // paginatedDeals holds only the page selected by filter.PageSize and
            // filter.PageNumber.
            response.StatusCode = (int)HttpStatusCode.OK;
            response.Message = "Deals found!";
            response.Data = paginatedDeals;
        }
        catch (Exception ex)
        {
            // On failure, Data is left unset and the message is the raw exception text.
            response.StatusCode = (int)HttpStatusCode.InternalServerError;
            response.Message = ex.Message;
        }

        return response;
    }
}
