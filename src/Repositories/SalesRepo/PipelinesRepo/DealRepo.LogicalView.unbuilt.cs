using SyreRen.Migrations;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.ActivityDto.Responses;
using syreren.DTO.Sales.ContactDto;
using syreren.DTO.Sales.EmailDto.Responses;
using syreren.DTO.Sales.LeadDto.EmailRequest;
using syreren.DTO.Sales.NotesDto.Responses;
using syreren.DTO.Sales.NotificationDto.Response;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Requests;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Sales.PipelineDto.DealDto.Responses;
using syreren.DTO.Sales.ProductDto;
using syreren.DTO.Sales.ProductDto.Responses;
using syreren.Handlers.Sales.PipelineRelated.Deal.Queries;
using syreren.Handlers.Sales.PipelineRelated.Stage.Queries;
using syreren.Models;
using syreren.Repositories.SalesRepo.CompanyRepo;
using syreren.Utils.Enums;
using syreren.Utils.Extensions;
using syreren.Utils.Helper;
using syreren.Utils.PermissionHandler;
using syreren.Utils.RepoHelper;
using syreren.Utils.ResponseTypes;
using SyreRen.Misc;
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
        public async Task<DynamicResponseType<PaginatedResult<PipelineBoardDeals>>> GetAllDealsByLogicalView(
    Guid boardId, Guid viewId, Guid? userRoleId, string? searchQuery,
    DealFilterBy? filterBy, string? activityType, string? searchBy, bool sortByDate, PaginationFilter? filter)
        {
            // Paging counts as requested only when a filter with a page number of 1 or more is
            // given. Otherwise the response reports a single page sized to the returned rows,
            // although the queries below still default to page 1 and 20 rows.
            bool isPaginationProvided = filter != null && filter.PageNumber > 0;
            PaginationFilter? validFilter = isPaginationProvided ? filter : null;

            // This is the caller's id taken from the token, despite the variable name.
            var parentId = this._jwtToken.ExtractUserId();

            // effectiveUserId is the user whose data is being viewed, and scopeUserIds is the set
            // of owners whose activities count in the activity filters below.
            var (effectiveUserId, scopeUserIds) = await this._resolver.ResolveScopeAsync(HttpContext, this._context, parentId);

            // This is false when the user row or its role is missing, so visibility then falls
            // back to the scoped checks.
            bool isVisibilityAll = await this._context.Users.AsNoTracking()
                .Where(u => u.Id == parentId)
                .Select(u => u.Roles.Permissions.VisibilityLevel == RoleEnums.VisibilityLevel.All)
                .FirstOrDefaultAsync();

            // AsNoTracking is used because the board is read-only here. The later Include calls
            // for forecasts and assigned-back users are added on top of this same query.
            IQueryable<Deal> query = this._context.Deals
                .Include(d => d.Companies)
                .Include(d => d.Stage)
                .ThenInclude(s => s.PipelineBoard)
                .ThenInclude(pb => pb.PipelineBoardDates)
                .Include(d => d.Stage)
                .ThenInclude(s => s.PipelineBoard)
                .ThenInclude(pb => pb.ConversionRates)
                .Include(d => d.Contacts)
                .ThenInclude(c => c.ContactDeals)
                .Include(d => d.ContactDeals)
                .Include(d => d.DealUsers)
                .ThenInclude(du => du.Users)
                .ThenInclude(u => u.Roles)
                .Include(d => d.Activities)
                .ThenInclude(a => a.ActivityParticipants)
                .ThenInclude(p => p.Contact)
                .Include(d => d.Activities)
                .ThenInclude(a => a.ActivityParticipants)
                .ThenInclude(p => p.Lead)
                .Include(d => d.Activities)
                .ThenInclude(a => a.ActivityParticipants)
                .ThenInclude(p => p.User)
                .ThenInclude(u => u.Roles)
                .Include(d => d.Activities)
                .ThenInclude(a => a.ActivityTasks)
                .Include(d => d.Quotes)
                .Include(d => d.DealCustomFields)
                 .ThenInclude(dcf => dcf.CustomField)
                .Include(d => d.EmailMessages)
                .Include(d => d.DealTags)
                .ThenInclude(dt => dt.Tag)
                .Include(d => d.DealSource)
                .Where(d => d.StageId != null
                            && d.Stage != null
                            && d.Stage.BoardId == boardId
                            && d.IsDeleted == false)
                .AsNoTracking();

            // Apply search filter
            if (!string.IsNullOrEmpty(searchQuery))
            {
                // Some branches below compare against this lowered copy with Contains, while the
                // others use ILike on the raw text. Both approaches are case-insensitive.
                var searchLower = searchQuery.ToLower();
                // When searching by "user", a username match counts only for users inside the
                // caller's scope.
                bool searchOnlyByUser = string.Equals(searchBy, "user", StringComparison.OrdinalIgnoreCase);
                // The caller is treated as tenant admin when the resolved scope user is the caller
                // itself. In that case username matches are not narrowed by ParentId.
                bool searchIsTenantAdmin = effectiveUserId == parentId;

                // Use GetListPredicate for search filtering
                var searchPredicate = this._resolver.GetListPredicate<Deal>(
                    false, // searchByUser
                    filterBy == DealFilterBy.Mine || filterBy == null, // searchByMe
                    userRoleId ?? Guid.Empty,
                    effectiveUserId,
                    null,
                    null,
                    IDealRepo.userType);

                // Combine with search-specific filters
                Expression<Func<Deal, bool>> combinedSearchPredicate = d =>
                    EF.Functions.ILike(d.Value.ToString() ?? "", $"%{searchQuery}%") ||
                    EF.Functions.ILike(d.Title ?? "", $"%{searchQuery}%") ||
                    (d.Companies != null && d.Companies.Any(c => c.Name != null && EF.Functions.ILike(c.Name, $"%{searchQuery}%"))) ||

                    d.Contacts.Any(c => c.Name.ToLower().Contains(searchLower)) ||
                    d.DealUsers.Any(du =>
                    du.Users != null &&
                    du.Users.UserName != null &&
                    EF.Functions.ILike(du.Users.UserName, $"%{searchQuery}%") &&
                   (
                    !searchOnlyByUser ||
                    (!searchIsTenantAdmin && du.Users.ParentId == effectiveUserId) ||
                     searchIsTenantAdmin
                  )) ||
                    d.Quotes.Any(q => q.Title.ToLower().Contains(searchLower)) ||
                    d.Quotes.Any(q => q.QuoteNumber.ToLower().Contains(searchLower)) ||
                    d.Quotes.Any(q => q.Id.ToString().Contains(searchLower)) ||
                    (d.DealSource != null && d.DealSource.Name != null && EF.Functions.ILike(d.DealSource.Name, $"%{searchQuery}%"));

                // The visibility predicate and the search predicate are combined, so a search
                // never widens the rows the caller may see.
                query = query.Where(this._resolver.Combine(searchPredicate, combinedSearchPredicate));
            }
            else
            {
                // Apply basic filtering without search
                var basicPredicate = this._resolver.GetListPredicate<Deal>(
                    false, // searchByUser
                    filterBy == DealFilterBy.Mine || filterBy == null, // searchByMe
                    userRoleId ?? Guid.Empty,
                    effectiveUserId);
                // With no search text, only the visibility predicate applies. A null filterBy
                // behaves like Mine.
                query = query.Where(basicPredicate);
            }

            // Apply activity type filtering
            if (!string.IsNullOrEmpty(activityType))
            {
                var lowerType = activityType.ToLower();

                // This read predicate is combined into every activity case except open_orders,
                // which relies only on the earlier visibility filter.
                var activityPredicate = this._resolver.GetReadListPredicate<Deal>(
                    isVisibilityAll,
                    false,
                    userRoleId ?? Guid.Empty,
                    effectiveUserId);

                // Matching ignores case, and an unknown activity type leaves the query unfiltered.
                switch (lowerType)
                {
                    // When effectiveUserId is null or isVisibilityAll is true, the owner check
                    // is skipped, but each Any below still applies its dates and status.
                    case "overdue_tasks":
                        // A deal matches if it has an overdue open task that is not on hold, or a
                        // non-task activity whose start time has passed and that is neither
                        // Scheduled nor completed.
                        query = query.Where(
                            this._resolver.Combine(
                                activityPredicate,
                                d =>
                                    d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        a.OwnerId != null &&
                                        scopeUserIds.Contains((Guid)a.OwnerId))
                                        &&
                                        a.ActivityTasks != null &&
                                        a.ActivityTasks.Any(t =>
                                            t.DueDate < DateTime.UtcNow &&
                                            t.IsCompleted != "true" &&
                                            t.TaskStatus != "on_hold")
                                    ) ||
                                    d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)a.OwnerId!))
                                        &&
                                        a.ActivityType != null &&
                                        a.ActivityType != "task" &&
                                        a.StartTime < DateTime.UtcNow &&
                                        a.Status != "Scheduled" &&
                                        a.IsCompleted != "true"
                                    )
                            )
                        );
                        break;

                    // A deal matches if it has a finished non-task activity (ended or marked
                    // completed), or a task that was due in the past and is completed or on hold.
                    case "past_activity":
                        query = query.Where(
                            this._resolver.Combine(
                                activityPredicate,
                                d =>
                                    (d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)a.OwnerId!))
                                        &&
                                        a.ActivityType != null &&
                                        a.ActivityType != "task" &&
                                        a.Status != "Scheduled" &&
                                        (a.EndTime < DateTime.UtcNow || a.IsCompleted == "true")
                                    )) ||
                                    (d.Activities.SelectMany(a => a.ActivityTasks).Any(t =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)t.AssigneeUserId!))
                                        &&
                                        t.DueDate.HasValue &&
                                        t.DueDate < DateTime.UtcNow &&
                                        (t.IsCompleted == "true" || t.TaskStatus == "on_hold")
                                    ))
                            )
                        );
                        break;

                    // "Today" is the UTC calendar date. For example, a task due at 23:30 local
                    // time in a zone ahead of UTC can land on the previous UTC day.
                    case "today_activity":
                        query = query.Where(
                            this._resolver.Combine(
                                activityPredicate,
                                d =>
                                    d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)a.OwnerId!))
                                        &&
                                        a.ActivityType != null &&
                                        a.ActivityType != "task" &&
                                        a.StartTime.HasValue &&
                                        a.StartTime.Value.Date == DateTime.UtcNow.Date &&
                                        a.Status != "Scheduled" &&
                                        a.IsCompleted != "true"
                                    ) ||
                                    d.Activities.SelectMany(a => a.ActivityTasks).Any(t =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)t.AssigneeUserId!))
                                        &&
                                        t.DueDate.HasValue &&
                                        t.DueDate.Value.Date == DateTime.UtcNow.Date &&
                                        t.IsCompleted != "true"
                                    )
                            )
                        );
                        break;

                    // Upcoming means a UTC date strictly after today, so items due later today
                    // fall under today_activity instead.
                    case "upcoming_activity":
                        query = query.Where(
                            this._resolver.Combine(
                                activityPredicate,
                                d =>
                                    d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)a.OwnerId!))
                                        &&
                                        a.ActivityType != null &&
                                        a.ActivityType != "task" &&
                                        a.StartTime.HasValue &&
                                        a.StartTime.Value.Date > DateTime.UtcNow.Date &&
                                        a.Status != "Scheduled" &&
                                        a.IsCompleted != "true"
                                    ) ||
                                    d.Activities.SelectMany(a => a.ActivityTasks).Any(t =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)t.AssigneeUserId!))
                                        &&
                                        t.DueDate.HasValue &&
                                        t.DueDate.Value.Date > DateTime.UtcNow.Date &&
                                        t.IsCompleted != "true" &&
                                        t.TaskStatus != "on_hold"
                                    )
                            )
                        );
                        break;

                    case "scheduled_activities":
                        query = query.Where(
                            this._resolver.Combine(
                                activityPredicate,
                                d => d.Activities.Any(a =>
                                        (effectiveUserId == null ||
                                        isVisibilityAll ||
                                        scopeUserIds.Contains((Guid)a.OwnerId!))
                                        &&
                                        a.ActivityType != null &&
                                        a.ActivityType != "task" &&
                                        a.Status != "Scheduled" &&
                                        a.IsCompleted != "true"
                                    )
                            )
                        );
                        break;

                    // An open order is any quote with status "Accepted", with no activity or owner
                    // check.
                    case "open_orders":
                        query = query.Where(d => d.Quotes.Any(q => q.Status == "Accepted"));
                        break;

                    default:
                        break;
                }
            }

            // Apply filter criteria
            if (filter != null && filter.FilterCriteria != null && filter.FilterCriteria.Count > 0)
            {
                var ctx = this._context;
                FilterUtils f = new FilterUtils();
                f.SetContext(IDealRepo.userType, userId, ctx);
                query = f.ApplyFilter(query, filter.FilterCriteria);
            }

            // Get total count for pagination
            int totalItems = await query.CountAsync();

            // Apply custom ordering and pagination
            List<Deal> paginatedDeals;
            if (sortByDate)
            {
                try
                {
                    // This loads every non-deleted activity and task in the table, not just this
                    // board's, and matches them to deals in memory.
                    var allActivities = await this._context.Activities
                        .Where(a => a.IsDeleted != true)
                        .Select(a => new { a.DealId, a.StartTime, a.EndTime, a.ActivityType, a.IsCompleted })
                        .ToListAsync();

                    var allTasks = await this._context.ActivityTasks
                        .Where(t => t.IsDeleted != true)
                        .Select(t => new { t.Activity.DealId, t.DueDate, t.IsCompleted })
                        .ToListAsync();

                    var listData = new List<DateTime?>();

                    var allDealIds = await query
                        .Select(d => d.Id)
                        .ToListAsync();

                    // listData is filled in the same order as allDealIds, one entry per deal, so
                    // position i in one list belongs to position i in the other.
                    foreach (var dealId in allDealIds)
                    {
                        // For each deal, this picks the earliest open non-task activity that still
                        // has a start or end time in the future.
                        var scheduleDate = allActivities
                            .Where(a => a.DealId == dealId &&
                                       a.ActivityType != "task" &&
                                       a.IsCompleted == null &&
                                       ((a.StartTime != null && a.StartTime > DateTime.UtcNow) ||
                                        (a.EndTime != null && a.EndTime > DateTime.UtcNow)))
                            .OrderBy(a => a.StartTime ?? a.EndTime)
                            .FirstOrDefault();

                        // This is the earliest future due date among the deal's open tasks.
                        var scheduleDueDate = allTasks
                            .Where(t => t.DealId == dealId &&
                                       t.IsCompleted == null &&
                                       t.DueDate != null && t.DueDate > DateTime.UtcNow)
                            .OrderBy(t => t.DueDate)
                            .Select(t => t.DueDate)
                            .FirstOrDefault();

                        if (scheduleDate != null && scheduleDueDate != null)
                        {
                            // The comparison uses the activity's StartTime even when the activity
                            // was selected by its EndTime. If StartTime is null the comparison is
                            // false, so the task due date is chosen.
                            var final = scheduleDate.StartTime < scheduleDueDate ? scheduleDate.StartTime : scheduleDueDate;
                            listData.Add(final);
                        }
                        else if (scheduleDate != null && scheduleDueDate == null)
                        {
                            var final = scheduleDate.StartTime ?? scheduleDate.EndTime;
                            listData.Add(final);
                        }
                        else if (scheduleDate == null && scheduleDueDate != null)
                        {
                            var final = scheduleDueDate;
                            listData.Add(final);
                        }
                        else
                        {
                            // A null entry keeps the two lists aligned for deals that have no
                            // upcoming activity or task.
                            listData.Add(null);
                        }
                    }

                    PaginatedResult<Deal>? dealsByDate = null;

                    if (allDealIds.Count > 0)
                    {
                        // This is skipped when no deals match, which leaves dealsByDate null. Page
                        // number and size default to 1 and 20.
                        dealsByDate = await allDealIds.FilterByFinalDateAsync(listData, BusinessRuleHelper.IsOrderSmaller("created_date", "desc"), filter?.PageNumber ?? 1, filter?.PageSize ?? 20);
                    }

                    var totalDealIds = dealsByDate?.Data;

                    paginatedDeals = (await query.Where(d => totalDealIds!.Contains(d.Id))
                         .Include(d => d.DealForecastDetails).Include(d => d.AssignBackUsers)
                        .ThenInclude(s => s.Users).ThenInclude(s => s.Roles).ToListAsync()).OrderBy(d => totalDealIds!.IndexOf(d.Id)).ToList();
                }
                catch
                {
                    paginatedDeals = await query
                        .OrderByCustom("created_date", "desc")
                       .Include(d => d.DealForecastDetails).Include(d => d.AssignBackUsers)
                        .ThenInclude(s => s.Users).ThenInclude(s => s.Roles)
                        .Skip(((filter?.PageNumber ?? 1) - 1) * ((filter?.PageSize ?? 20)))
                        .Take(filter?.PageSize ?? 20)
                        .ToListAsync();
                }
            }
            else
            {
                paginatedDeals = await query
                    .OrderByCustom("created_date", "desc")
                   .Include(d => d.DealForecastDetails).Include(d => d.AssignBackUsers)
                        .ThenInclude(s => s.Users).ThenInclude(s => s.Roles)
                    .Skip(((filter?.PageNumber ?? 1) - 1) * ((filter?.PageSize ?? 20)))
                    .Take(filter?.PageSize ?? 20)
                    .ToListAsync();
            }

            // Transform to result type
            var pipelinesResult = paginatedDeals.Select(d => new PipelineBoardDeals
            {
                BoardId = boardId,
                StageId = d.StageId,
                DealContext = new DealContext
                {
                    DealId = d.Id,
                    Title = d.Title,
                    StatusId = d.Stage!.LogicalViewId,
                    Status = d.StatusInfo!.LogicalViewName,
                    CreatedDate = DateTimeMapper.FormatToIso(d.CreatedDate),
                    UpdatedDate = DateTimeMapper.FormatToIso(d.UpdatedDate),
                    Value = d.Value,
                    IsEditable = d.StatusId == Guid.Parse("a9df8bc0-8437-438d-85e5-5926bbe252a3")
                },
                DealSource = new DealSource
                {
                    DealSourceId = d.DealSourceId.GetValueOrDefault(Guid.Empty),
                    DealSourceName = d.DealSource?.Name ?? "N/A"
                },
                Companies = d.Companies.Select(c => new syreren.DTO.CompanyDto
                {
                    Id = c.Id,
                    Name = c.Name!,
                    Website = c.Website,
                    CompanyEmail = c.Email,
                    PhoneNumber = c.PhoneNumber,
                    AddressLine1 = c.AddressLine1,
                    AddressLine2 = c.AddressLine2,
                    Country = c.CountryId == null ? null : new syreren.DTO.CountryDTO
                    {
                        CountryId = c.CountryId ?? Guid.Empty,
                        CountryName = c.Country?.CountryName
                    },
                    CreatedDate = Convert.ToDateTime(c.CreatedDate)
                }).ToList(),
                Contacts = d.Contacts.Select(c => new syreren.DTO.Sales.ContactDto.ContactDTO
                {
                    Id = c.Id,
                    Name = c.Name,
                    Email = c.Email,
                    PhoneNumber = c.PhoneNumber,
                    ContactPersonType = syreren.DTO.ContactPersonType.Lead,
                    CreatedDate = Convert.ToDateTime(c.CreatedDate),
                    UpdatedDate = Convert.ToDateTime(c.UpdatedDate),
                    CompanyId = c.CompanyId ?? Guid.Empty,
                    IsDefault = c.ContactDeals.FirstOrDefault(cd => cd.DealsId == d.Id)!.IsDefault
                }).OrderByDescending(c => c.IsDefault).ToList(),
                Quotes = d.Quotes.OrderByDescending(c => c.DateCreated).Select(q => new QuoteForPipelineDeal
                {
                    Id = q.Id,
                    QuoteTitle = q.Title,
                    QuoteNumber = q.QuoteNumber,
                    LastActivityDate = q.UpdatedDate,
                    StatusInfo = q.StatusInfo,
                    ForecastType = q.ForecastType,
                    SalesStage = q.SalesStage,
                    BestCaseValue = q.BestCaseValue,
                    CommitValue = q.CommitValue,
                    MostLikelyValue = q.MostLikelyValue,
                }).ToList(),
                DealForecastDetail = d.DealForecastDetails.Select(qf => new syreren.Utils.ResponseTypes.DealForecastDetails()
                {
                    Id = qf.Id,
                    ForecastType = qf.ForecastType,
                    SalesStage = qf.SalesStage,
                    BestCaseValue = qf.BestCaseValue,
                    CommitValue = qf.CommitValue,
                    MostLikelyValue = qf.MostLikelyValue,
                    DealClosingType = qf.DealClosingType,
                    DateClosed = qf.DateClosed
                }).ToList(),
                AssignedUsers = d.DealUsers.Select(du => new DealUserResponse
                {
                    UserID = du.UserId,
                    Username = du.Users!.UserName,
                    FirstName = du.Users!.FirstName!,
                    LastName = du.Users!.LastName!,
                    Image = du.Users!.ImageUrl,
                    RoleID = Guid.Parse(du.Users!.RoleId!.ToString()!),
                    Role = du.Users!.Roles!.Name
                }).ToList(),
                AssignedBackUsers = d.AssignBackUsers.Select(a => new DealUserResponse
                {
                    UserID = a.Users.Id,
                    Username = a.Users!.UserName,
                    FirstName = a.Users!.FirstName!,
                    LastName = a.Users!.LastName!,
                    Image = a.Users!.ImageUrl,
                    RoleID = Guid.Parse(a.Users!.RoleId!.ToString()!),
                    Role = a.Users!.Roles!.Name
                }).ToList(),
                Activities = d.Activities.Select(a => new GetActivityResponse
                {
                    ActivityId = a.ActivityId,
                    IsDeleted = a.IsDeleted ?? false,
                    ActivityType = a.ActivityType!,
                    ActivityTitle = a.Title,
                    Status = a.Status,
                    DateTimeRange = this.ResolveDateTimeRange(a),
                    ReminderDateTime = a.StartTime,
                    IsReminderSet = a.ReminderMinutes != null,
                    CompanyId = a.CompanyParticipant != null ? a.CompanyParticipant.CompanyId : Guid.Empty,
                    CompanyName = a.CompanyParticipant != null ? a.CompanyParticipant.Company!.Name : "N/A",
                    ContactId = a.ActivityParticipants.Where(a => a.Contact != null)
                      .Select(a => a.Contact!.Id).FirstOrDefault(),
                    ContactName = a.ActivityParticipants.Where(a => a.Contact != null)
                      .Select(a => a.Contact!.Name).FirstOrDefault(),
                    LeadId = a.ActivityParticipants.Where(a => a.Lead != null)
                      .Select(a => a.Lead!.Id).FirstOrDefault(),
                    AssignedUserId = a.ActivityParticipants.Where(a => a.User != null)
                        .Select(a => a.User!.Id).FirstOrDefault(),
                    AssignedUser = a.ActivityParticipants
                        .Where(a => a.User != null)
                        .Select(a => (a.User!.FirstName ?? "") + " " + (a.User.LastName ?? "")).FirstOrDefault(),
                    AssignedUserImageUrl = a.ActivityParticipants.Where(a => a.User != null)
                        .Select(a => a.User!.ImageUrl).FirstOrDefault(),
                    AssignedUserRole = a.ActivityParticipants.Where(a => a.User != null)
                        .Select(a => a.User!.Roles != null ? a.User!.Roles!.Name : "").FirstOrDefault(),
                    NextTaskDate = a.ActivityTasks.OrderBy(t => t.CreatedDate)
                                            .Select(t => t.DueDate).FirstOrDefault(),
                    NextTaskTitle = a.ActivityTasks.OrderBy(t => t.CreatedDate)
                                            .Select(t => t.TaskTitle).FirstOrDefault(),
                    NextTaskDescription = a.ActivityTasks.OrderBy(t => t.CreatedDate)
                                            .Select(t => t.Description).FirstOrDefault(),
                    NextTaskType = a.ActivityTasks.OrderBy(t => t.CreatedDate).Select(t => t.TaskType).FirstOrDefault() ?? "-",
                    MinutesMeetingOn = a.MinutesMeetingOn,
                    MinutesMeetingCreatedByUserName = a.MinutesMeetingCreatedByUserName
                }).ToList(),
                CustomFields = d.DealCustomFields.Select(dcf => new CustomFieldResponse
                {
                    CustomFieldID = dcf.CustomFieldId,
                    CustomFieldType = dcf.CustomField.CustomFieldType ?? "Textfield",
                    CustomFieldData = dcf.Data
                }).ToList(),
                EmailTags = d.DealTags.Select(ctd => new syreren.DTO.Shared.GetTagsResponse
                {
                    TagId = ctd.TagId,
                    TagTitle = ctd.Tag.Title
                }).ToList()
            }).ToList();

            // Return result, with or without pagination
            if (!isPaginationProvided)
            {
                // no pagination
                return new DynamicResponseType<PaginatedResult<PipelineBoardDeals>>
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Success (no pagination)",
                    Data = new PaginatedResult<PipelineBoardDeals>(
                                pipelinesResult,
                                pipelinesResult.Count,
                                1,
                                pipelinesResult.Count
                           )
                };

            }
            else
            {
                // with pagination
                return new DynamicResponseType<PaginatedResult<PipelineBoardDeals>>
                {
                    StatusCode = StatusCodes.Status200OK,
                    Message = "Success",
                    Data = new PaginatedResult<PipelineBoardDeals>(
                                 pipelinesResult,
                                 totalItems,
                                 validFilter!.PageNumber,
                                 validFilter.PageSize
                           )
                };
            }

        }
    }
}
