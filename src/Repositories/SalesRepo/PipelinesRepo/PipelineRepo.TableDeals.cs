/*
 * Builds one page of the pipeline's deal table for the selected user. GetTableDeals reads the
 * caller's currency, timezone and formats from the JWT. It narrows an EF Core deal query by
 * visibility, saved filter and search, then materializes it and applies the activity-type filter
 * in memory. After counting and paging, it batch-loads tags, contacts, teams and users for the
 * page, maps each deal to GetDealTableResponseDto, and optionally re-sorts that page.
 * _tableDealsCount is instance state overwritten on every call, so it reflects only the most
 * recent page request.
 */
using AutoMapper;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Filters;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using Microsoft.EntityFrameworkCore;
using VisibilityLevel = syreren.Utils.Enums.RoleEnums.VisibilityLevel;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;


public partial class PipelineRepo : IPipelineRepo{
    // The number of deals the last GetTableDeals call kept before paging.
    private int _tableDealsCount;

    /// <summary>
    /// Returns one page of the selected user's deals. The filters run in this order: visibility,
    /// saved filter, search, activity type. Paging happens in memory after all of them, and the
    /// count before paging is kept in _tableDealsCount.
    /// </summary>
    private async Task<IEnumerable<GetDealTableResponseDto>> GetTableDeals(Guid pipelineId, Guid parentId, string activityType,PaginationFilter validFilter, DealFilterBy? filter, string order, string sortBy, string searchBy="", string searchQuery="")
    {
        // The first character of the currency prefixes each Amount. The timezone, date format and
        // time format drive every local-time conversion below.
        string? userCurrency = _jwt.ExtractCurrency();
        string? userTimezone = _jwt.ExtractTimezone();
        string? userDateFormat = _jwt.ExtractDateFormat();
        string? userTimeFormat = _jwt.ExtractTimeFormat();
        var authUserId = _jwt.ExtractUserId();
        // 1️⃣ Get visibility of the auth user
        var visibility = await new GetVisibilityLevel(_context).GetVisibilityAsync(authUserId, "Deals");

        // Every branch starts from deals whose UserId equals parentId, so later UserId conditions
        // add nothing. AsSplitQuery sends the collection includes as separate SQL queries instead
        // of one wide join. AsNoTracking keeps the date edits made below out of the context's
        // change tracking.
        var dealsQuery = _context.Deals
            .Include(d => d.Activities)
            .Include(d => d.Board)
            .ThenInclude(b => b.Pipeline)
            .Include(d => d.DealTeams)
            .ThenInclude(dt => dt.Team)
            .Include(d => d.DealUsers)
            .ThenInclude(du => du.User)
            .Include(d => d.ContactDeals)
            .ThenInclude(cd => cd.Contact)
            .Include(d => d.Organization)
            .Include(d => d.DealReasons)
            .ThenInclude(d => d.Reason)
            .Include(d => d.DealReasons)
            .ThenInclude(d => d.ReasonRemark)
            .AsNoTracking()
            .AsSplitQuery()
            .Where(p => p.UserId == parentId); // parentId = user selected

        // 2️⃣ Check if user has children
        var hasChildren = await _context.Pipelines
            .AnyAsync(x => x.Id == pipelineId && x.Children.Any());
        
        // 3️⃣ Apply visibility filter
       if(parentId == authUserId || visibility == VisibilityLevel.All)
        {
            // hasChildren is true when this pipeline has at least one child. In that case deals
            // from all of the user's pipelines are kept; otherwise only deals whose stage board
            // belongs to pipelineId.
            if (hasChildren)
            {
                dealsQuery = dealsQuery.Where(d => d.UserId == parentId);
            }
            else
            {
                dealsQuery = dealsQuery.Where(d => d.UserId == parentId && d.Board.PipelineId == pipelineId);
            }
        }
        else if (visibility == VisibilityLevel.Team)
        {
            // The ids are loaded into a list first so that Contains can be translated into an SQL
            // IN clause.
            var teamIds = await _context.UserTeams
                .Where(x => x.UserId == authUserId)
                .Select(x => x.TeamId)
                .ToListAsync();

            // && binds tighter than ||, so the pipeline check applies only to the assigned-user
            // half. A deal shared with one of the caller's teams passes whatever pipeline its
            // board is in.
            dealsQuery = dealsQuery.Where(d =>
                d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)) ||
                d.DealUsers.Any(du => du.UserId == authUserId)&& d.Board.PipelineId==pipelineId);
        }
        else // own deals only
        {
            // Own deals are those that list the authenticated user in DealUsers, limited to boards
            // of this pipeline.
            dealsQuery = dealsQuery.Where(d => d.DealUsers.Any(du => du.UserId == authUserId)&& d.Board.PipelineId==pipelineId);
        }

        // The returned query replaces dealsQuery, so the search conditions below are added on top
        // of the saved filter.
        dealsQuery=await ApplyDealFilterBy(dealsQuery, filter, authUserId, parentId);
       // 🔹 Search filtering (applied BEFORE pagination)
        if (!string.IsNullOrWhiteSpace(searchBy) && !string.IsNullOrWhiteSpace(searchQuery))
        {
            // Both sides are lowercased, which gives case-insensitive substring matching. For
            // example, a query of "  ACME " becomes "acme" and matches "Acme Ltd".
            var search = searchQuery.Trim().ToLower();

            // A searchBy value matching no case adds no condition.
            switch (searchBy.ToLower())
            {
                case "name":
                    dealsQuery = dealsQuery.Where(d => d.Name.ToLower().Contains(search));
                    break;

                case "organization":
                    dealsQuery = dealsQuery.Where(d =>
                        d.Organization != null && d.Organization.Name.ToLower().Contains(search));
                    break;

                case "stagename":
                    dealsQuery = dealsQuery.Where(d =>
                        d.Board != null && d.Board.Name.ToLower().Contains(search));
                    break;

                // DealTags is not in the includes above; used inside Where, it is translated into
                // a subquery instead.
                case "dealtags":
                    dealsQuery = dealsQuery.Where(d =>
                        d.DealTags.Any(dt => dt.Tag != null && dt.Tag.Name.ToLower().Contains(search)));
                    break;

                // Matches the first name, or the last name when one is present.
                case "contactslist":
                    dealsQuery = dealsQuery.Where(d =>
                        d.ContactDeals.Any(cd => cd.Contact != null &&
                                                 (cd.Contact.FirstName.ToLower().Contains(search) ||
                                                  (cd.Contact.LastName != null &&
                                                   cd.Contact.LastName.ToLower().Contains(search)))));
                    break;
            }
        }
        // 5️⃣ Materialize deals
        var dealsQueryValue = await dealsQuery.ToListAsync();

        // Convert activity dates
        dealsQueryValue.SelectMany(a => a.Activities).ToList().ForEach(x =>
        {
            // Activity dates move to the user's timezone before the filters below compare their
            // date part with DateTime.Today.
            x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
        });
  
        var activityTypeEnums = activityType;
        // Runs on the materialized list. Any activityType not listed here leaves the list
        // unchanged.
        switch (activityTypeEnums)
        {
                case "all":
                     // With child pipelines, "all" keeps every pipeline's deals; without them,
                     // only deals on this pipeline's boards.
                     if(!hasChildren)dealsQueryValue = dealsQueryValue.Where(d => d.Board.PipelineId==pipelineId).ToList();
                    break;

                case "today-activities":
                   // Open deals are those whose stage board is named neither "Won" nor "Loss".
                   // Only the date part of each activity is compared with today.
                   dealsQueryValue = dealsQueryValue.Where(d => d.Board.PipelineId==pipelineId && d.Board.Name != "Won" && d.Board.Name != "Loss" &&
                        d.Activities.Any(a => a.Date.Date == DateTime.Today)).ToList();
                    break;

                case "without-activities":
                  // Keeps open deals in this pipeline that have no activities at all.
                  dealsQueryValue =  dealsQueryValue.Where(d =>  d.Board.PipelineId==pipelineId && d.Board.Name != "Won" && d.Board.Name != "Loss" && !d.Activities.Any()).ToList();
                    break;

                case "overdue":
                  // An activity is overdue when its date is before today and it has either no
                  // status or an Active status. For example, yesterday's activity with a null
                  // ActivityStatus counts.
                  dealsQueryValue =  dealsQueryValue.Where(d => d.Board.PipelineId==pipelineId && d.Board.Name != "Won" && d.Board.Name != "Loss" && d.Activities.Any(a => (a.Date.Date < DateTime.Today && a.ActivityStatus==null) || (a.Date.Date < DateTime.Today && a.ActivityStatus.StatusType==ActivityStatusType.Active))).ToList();
                    break;
        }
        _tableDealsCount = dealsQueryValue.Count;
       
        // Paging sorts newest first by CreatedAt. PageNumber 3 with PageSize 20 skips 40 deals and
        // takes the next 20.
        var dealsQueryData = dealsQueryValue
            .OrderByDescending(d => d.CreatedAt).Skip((validFilter.PageNumber - 1) * validFilter.PageSize)
            .Take(validFilter.PageSize).ToList();
        
        // 1️⃣ Convert entity datetime fields to local timezone
        dealsQueryData.ConvertDatesToLocalTime(_timezoneHelper,userTimezone, userDateFormat, userTimeFormat);

        // Convert ClosingDate
        dealsQueryData.Where(d => d.ClosingDate != null).ToList().ForEach(d =>
        {
            // Only the page's deals with a ClosingDate are converted, so unpaged deals are never
            // touched.
            d.ClosingDate = _timezoneHelper.ConvertToLocalTime(d.ClosingDate, userTimezone);
        });
        
        // Batch load tags/contacts/teams/users for all deals (avoid N+1)
        var dealIds = dealsQueryData.Select(d => d.Id).ToList();
        // Each batch query fetches rows for all of the page's deal ids at once. The mapping below
        // then picks each deal's rows in memory.
        var dealTags = await _context.DealTags
            .Include(dt => dt.Tag)
            .Where(dt => dealIds.Contains((Guid)dt.DealId))
            .AsNoTracking()
            .ToListAsync();
        var contactDeals = await _context.ContactDeals
            .Include(cd => cd.Contact)
            .Where(cd => dealIds.Contains(cd.DealId))
            .ToListAsync();
        var dealTeams = await _context.DealTeams
            .Include(dt => dt.Team)
            .Where(dt => dealIds.Contains(dt.DealId))
            .ToListAsync();
        var dealUsers = await _context.DealUsers
            .Include(dt => dt.User)
            .Where(dt => dealIds.Contains(dt.DealId))
            .ToListAsync();

        // DefaultIfEmpty("") gives Aggregate one element when a deal has no links, so those
        // strings become empty rather than throwing. For example, currency "USD" with Amount 1500
        // gives "U 1500". UsersList and TeamsList come from the included navigations, while the
        // Users and Teams strings come from the batch queries. DealReason takes the reason with
        // the latest CreatedAt.
        var response = dealsQueryData.Select(deal => new GetDealTableResponseDto
        {
            Id = deal.Id,
            Name = deal.Name,
            Amount = deal.Amount != null ? $"{userCurrency[0]} {deal.Amount}" : "",
            Description = deal.Description,
            ClosingDate = deal.ClosingDate.ToString(userDateFormat),
            CreatedAt = deal.CreatedAt,
            UpdatedAt = deal.UpdatedAt,
            FormattedCreatedAt = deal.FormattedCreatedAt,
            FormattedUpdatedAt = deal.FormattedUpdatedAt,
            Index = deal.Index,
            BoardId = deal.BoardId,
            Board = new BoardDealViewResponseDto
            {
                Id = deal.Board.Id,
                Name = deal.Board.Name,
                Color = deal.Board.Color
            },
            Tags = dealTags.Where(dt => dt.DealId == deal.Id).Select(dt => dt.Tag.Name)
                .DefaultIfEmpty("").Aggregate((a, b) => a + ", " + b),
            Contacts = contactDeals.Where(cd => cd.DealId == deal.Id).Select(cd => cd.Contact.FirstName)
                .DefaultIfEmpty("").Aggregate((a, b) => a + ", " + b),
            Organization = deal.Organization is not null ? deal.Organization.Name : null,
            ContactsList = contactDeals.Where(cd => cd.DealId == deal.Id).Select(cd => new DealContactResponseDto
            {
                Id = cd.Id,
                Name = cd.Contact.FirstName + " " + (cd.Contact.LastName is not null ? cd.Contact.LastName : "")
            }).ToList(),
            Teams = dealTeams.Where(dt => dt.DealId == deal.Id).Select(dt => dt.Team.Name).DefaultIfEmpty("")
                .Aggregate((a, b) => a + ", " + b),
            Users = dealUsers.Where(dt => dt.DealId == deal.Id).Select(dt => dt.User.Name).DefaultIfEmpty("")
                .Aggregate((a, b) => a + ", " + b),
            UsersList = deal.DealUsers.Select(du => new GetDealUserResponseDto { Id = du.User.Id, Name = du.User.Name })
                .ToList(),
            TeamsList = deal.DealTeams.Select(dt => new GetDealTeamResponseDto { Id = dt.Team.Id, Name = dt.Team.Name })
                .ToList(),
            DealReason = deal.DealReasons != null ? (deal.DealReasons.OrderBy(x => x.CreatedAt).Select(x => new GetDealReasonDto
            {
                Id = x.ReasonId,
                Title = x.Reason.Title,
                RemarkId = x.ReasonRemarkId,
                RemarkName = x.ReasonRemark.Remarks
            }).LastOrDefault()) : null
        })
            .OrderByDescending(p => p.CreatedAt)
            .ToList();

        // Apply sorting
        if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
        {
            // Sorting only reorders the current page. Any order other than "asc" sorts descending.
            // An unknown or missing sortBy keeps the newest-first order.
            switch (sortBy?.ToLower())
            {
                // Name, organization, contacts and teams use the default string comparer on the
                // joined display text.
                case "name":
                    response = order.ToLower() == "asc"
                        ? response.OrderBy(d => d.Name).ToList()
                        : response.OrderByDescending(d => d.Name).ToList();
                    break;
                case "organization":
                    response = order.ToLower() == "asc"
                        ? response.OrderBy(d => d.Organization).ToList()
                        : response.OrderByDescending(d => d.Organization).ToList();
                    break;
                case "contacts":
                    response = order.ToLower() == "asc"
                        ? response.OrderBy(d => d.Contacts).ToList()
                        : response.OrderByDescending(d => d.Contacts).ToList();
                    break;
                // The amount is parsed back from its display text, using the part after the first
                // space. For example, "U 1500" sorts as 1500, and an empty Amount sorts as 0.
                case "amount":
                    response = order.ToLower() == "asc"
                        ? response.OrderBy(d => string.IsNullOrEmpty(d.Amount) ? 0 : Convert.ToDecimal(d.Amount.Split(' ')[1])).ToList()
                        : response.OrderByDescending(d => string.IsNullOrEmpty(d.Amount) ? 0 : Convert.ToDecimal(d.Amount.Split(' ')[1])).ToList();
                    break;
                case "teams":
                    response = order.ToLower() == "asc"
                        ? response.OrderBy(d => d.Teams).ToList()
                        : response.OrderByDescending(d => d.Teams).ToList();
                    break;
            }
        }
     
    // These are the page rows, newest first unless sortBy and order re-sorted them.
    return response;
}

}
