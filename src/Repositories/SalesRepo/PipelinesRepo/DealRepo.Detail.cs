/*
 * Loads one deal with its board, pipeline, teams, users, contacts, organization, tags, type,
 * reasons and custom fields, and flattens it into a response DTO whose dates are shown in the
 * caller's timezone and date format. GetById reads the caller from the JWT and resolves their
 * parent id. It returns a deal only when that deal is owned by the parent id and sits in the
 * requested pipeline. Outcomes are reported through the response object's status code and message
 * rather than thrown. GetLastActivityStatusText is static and builds a status label and priority
 * from the deal's most recently created activity, using the timezone helper and the current UTC
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AutoMapper;
using Azure.Core;
using syreren.Configurations;
using syreren.Constants;
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealDto.Request;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.TokenClaims;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MimeKit.Encodings;
using syreren.Utils.Enums;
using Microsoft.Graph;
using HtmlAgilityPack;
using System.Runtime;
using syreren.Utils.Extensions;
using syreren.Migrations;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;
public partial class DealRepo : IDealRepo
{
    /// <summary>
    /// Yields 200 with the DTO, 404 with no data when nothing matches, or 500 when any exception is
    /// caught.
    /// </summary>
    public async Task<DynamicResponseType<GetDealResponseDto?>> GetById(Guid dealId, Guid pipelineId)
    {
        var response = new DynamicResponseType<GetDealResponseDto?>();
        try
        {

            var userId = _jwtToken.ExtractUserId();

            // Deals are filtered by the parent id resolved here rather than by the caller's own
            // id, so every user that resolves to the same parent sees the same deals.
            var extractParentId = new ExtractParentId(_db);
            var parentId = await extractParentId.GetParentIdAsync(userId);

            // The timezone and date format pattern from the token are applied to most dates in the
            // mapping below.
            string userTimezone = _jwtToken.ExtractTimezone();
            string userDateFormat = _jwtToken.ExtractDateFormat();

            // All three conditions must hold, so an existing deal id under another owner or
            // another pipeline still ends as 404. No tracking is needed because nothing is saved.
            // AsSplitQuery issues separate SQL statements for the included collections instead of
            // one wide join. DealReasons is included twice so that both Reason and ReasonRemark
            // get loaded.
            var deal = await _db.Deals
                   .AsNoTracking()
                       .Include(query => query.Board)
                            .ThenInclude(query => query.Pipeline)
                       .Include(d => d.DealTeams)
                       .ThenInclude(d => d.Team)
                       .Include(d => d.DealUsers)
                       .ThenInclude(d => d.User)
                       .Include(d => d.ContactDeals)
                       .ThenInclude(dc => dc.Contact)
                       .ThenInclude(c => c.Organization)
                       .Include(d => d.Organization)
                   .AsNoTracking()
                          .Include(query => query.DealTags)
                          .ThenInclude(query => query.Tag)
                       .Include(d => d.DealType)
                   .AsNoTracking()
                       .Include(d => d.DealReasons)
                       .ThenInclude(d => d.Reason)
                   .AsNoTracking()
                       .Include(d => d.DealReasons)
                       .ThenInclude(d => d.ReasonRemark)
                   .AsNoTracking()
                       .Include(d => d.DealCustomFields)
                       .ThenInclude(d => d.CustomFieldDeal)
                       .AsSplitQuery()
                       .FirstOrDefaultAsync(deal => deal.Id == dealId && deal.UserId == parentId && deal.Board.PipelineId == pipelineId);

            // FirstOrDefaultAsync returns null on no match, which becomes 404 with Data left
            // unset.
            if (deal == null)
            {
                response.StatusCode = 404;
                response.Message = "Deal not found!";
                return response;
            }

            // ClosingDate and the created and updated times pass through the timezone conversion,
            // but _closingDate and LastModifiedOn format the stored values unconverted.
            // DealReasons keeps only the reason with the latest CreatedAt, or null when the deal
            // has none. The team and user id lists repeat the ids already shown in Teams and
            // Users.
            var dealDto = new GetDealResponseDto
            {
                Id = deal.Id,
                Name = deal.Name,
                BoardId = deal.BoardId,
                PipelineName = deal.Board.Pipeline.Name,
                Amount = deal.Amount.ToString(),
                ClosingDate = _timezone.ConvertToLocalTime(deal.ClosingDate, userTimezone).ToString(userDateFormat),
                _closingDate = deal.ClosingDate.ToString("yyyy-MM-dd"),
                Description = deal.Description,
                CreatedAt = _timezone.ConvertToLocalTime(deal.CreatedAt, userTimezone),
                UpdatedAt = _timezone.ConvertToLocalTime(deal.UpdatedAt, userTimezone),
                FormattedCreatedAt = _timezone.ConvertToLocalTime(deal.CreatedAt, userTimezone).ToString(userDateFormat),
                FormattedUpdatedAt = _timezone.ConvertToLocalTime(deal.UpdatedAt, userTimezone).ToString(userDateFormat),
                Index = deal.Index,
                LastModifiedOn = deal.UpdatedAt.ToString(userDateFormat),
                Board = new BoardDealViewResponseDto
                {
                    Color = deal.Board.Color,
                    Id = deal.Board.Id,
                    Name = deal.Board.Name
                },
                DealType = deal.DealType == null ? null : new DealTypeViewResponseDto
                {
                    Id = deal.DealTypeId,
                    Name = deal.DealType.Name
                },
                Organization = deal.Organization == null ? null : new GetDealContactOrganizationResponseDto
                {
                    Id = deal.Organization.Id,
                    Name = deal.Organization.Name,
                    PhoneNumber = deal.Organization.PhoneNumber,
                    Website = deal.Organization.Website,
                    Description = deal.Organization.Description,
                    Address = deal.Organization.Address,
                    Email = deal.Organization.Email,
                },
                Teams = deal.DealTeams.Select(dt => new GetDealTeamResponseDto
                {
                    Id = dt.Team.Id,
                    Name = dt.Team.Name,
                }).ToList(),
                teamIds = deal.DealTeams != null ? deal.DealTeams.Select(x => x.TeamId).ToList() : null,
                Users = deal.DealUsers.Select(du => new GetDealUserResponseDto
                {
                    Id = du.User.Id,
                    Name = du.User.Name,
                }).ToList(),
                userIds = deal.DealUsers != null ? deal.DealUsers.Select(x => x.UserId).ToList() : null,
                Contacts = deal.ContactDeals
                        .Select(dc => new GetDealContactResponseDto
                        {
                            Id = dc.Contact.Id,
                            FirstName = dc.Contact.FirstName,
                            LastName = dc.Contact.LastName,
                            Email = dc.Contact.Email,
                            Phone = dc.Contact.Phone
                        }).ToList(),
                DealTags = deal.DealTags.Select(query => new ViewDealTag
                {
                    Id = query.Tag.Id,
                    Name = query.Tag.Name,
                }).ToList(),
                CustomFields = deal.DealCustomFields.Select(dcf => new CustomFieldOrganizationDto
                {
                    fieldId = dcf.CustomFieldDeal.Id,
                    id = dcf.Id,
                    FieldName = dcf.CustomFieldDeal.FieldName,
                    FieldValue = dcf.FieldValue,
                    CustomFieldType = dcf.CustomFieldDeal.CustomFieldType.ToString() ?? "",
                    SubType = dcf.CustomFieldDeal.SubType.ToString() ?? "",
                    IsEncrypted = dcf.CustomFieldDeal.IsEncrypted,
                    PhoneCharacterLength = dcf.CustomFieldDeal.PhoneCharacterLength,
                    FieldMultiValue = dcf.CustomFieldDeal.FieldMultiValue,
                    DefaultValue = dcf.CustomFieldDeal.DefaultValue,
                    IsRequired = dcf.CustomFieldDeal.IsRequired
                }).ToList(),
                DealReasons = deal.DealReasons != null ? deal.DealReasons.OrderBy(x => x.CreatedAt).Select(x => new BoardDealReasonViewResponseDto
                {
                    Id = x.ReasonId,
                    Name = x.Reason!.Title,
                    RemarkId = x.ReasonRemarkId

                }).LastOrDefault() : null
            };

            // The success result is a fresh object, so the earlier response instance is used only
            // by the 404 and error paths.
            return new DynamicResponseType<GetDealResponseDto?>
            {
                StatusCode = 200,
                Data = dealDto,
                Message = "Deal retrieved successfully!"
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex.Message);
            response.StatusCode = 500;
            // The inner exception's message is preferred because it usually carries the underlying
            // database error. The log above records only the outer message.
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Returns a label with priority 1 for no activity, 2 for overdue and 3 for upcoming.
    /// Activities must already be loaded and non-null, because Count is read directly.
    /// ActivityStatus on the newest activity is read when present.
    /// </summary>
    public static (string statusText, int priority) GetLastActivityStatusText(Deal d, ITimezoneHelper timezoneHelper, string userTimeZone)
    {
        // String Contents
        const string noActivity = "No Activity";
        const int noActivityPriority = 1;
        const string daysText = "day";
        const string hoursText = "hour";
        const string minutesText = "min";
        const string lateByPrefix = "Late by ";
        const string lessThanMinute = "less than a minute";
        const int overduePriority = 2;
        const string todayPrefix = "Today after ";
        const string tomorrowPrefix = "Tomorrow at ";
        const string afterPrefix = "After ";
        const string andText = " and ";
        const int upcomingPriority = 3;

        // Check if there are any activities for the deal
        if (d.Activities.Count == 0)
        {
            // A deal with an empty activity collection counts as having no activity.
            return (noActivity, noActivityPriority);
        }

        // Get the most recently created activity of the deal
        var mostRecentActivity = d.Activities.OrderByDescending(query => query.CreatedAt).FirstOrDefault();

        if (mostRecentActivity == null)
        {
            return (noActivity, noActivityPriority);
        }

        // Only the newest activity is checked. If it is closed, the deal reports no activity even
        // when older activities are still open.
        if (mostRecentActivity.ActivityStatus != null && mostRecentActivity.ActivityStatus.StatusType == ActivityStatusType.Closed)
        {
            return (noActivity, noActivityPriority);
        }

        // Extract activity date and time
        DateTime activityDateTime = mostRecentActivity.Date;
        // With an EndTime, the deadline is Date plus that time of day, shifted into the user's
        // zone. Date 00:00 plus EndTime 14:30 gives 14:30 on that day before conversion. Without
        // an EndTime, Date is used as stored and is not converted.
        if (mostRecentActivity.EndTime != null)
        {
            activityDateTime = timezoneHelper.ConvertToLocalTime(activityDateTime + mostRecentActivity.EndTime.Value.ToTimeSpan(), userTimeZone);
        }

        // Get the current UTC time
        var utcNow = DateTime.UtcNow;

        // Calculate the time difference
        var timeDifference = activityDateTime - timezoneHelper.ConvertToLocalTime(utcNow, userTimeZone);

        // Determine the status based on the time difference
        if (timeDifference.TotalSeconds < 0) // Overdue
        {
            // Duration makes the gap positive. Whole days, hours and minutes are then taken, and
            // seconds are dropped.
            timeDifference = timeDifference.Duration(); // Absolute value
            int days = timeDifference.Days;
            int hours = timeDifference.Hours;
            int minutes = timeDifference.Minutes;

            // Build the readable difference string
            List<string> timeParts = new List<string>();
            if (days > 0)
            {
                // Each unit takes an "s" unless it equals 1. For example, 1 day and 2 hours gives
                // "1 day" and "2 hours".
                timeParts.Add($"{days} {daysText}{(days == 1 ? "" : "s")}");
            }
            if (hours > 0)
            {
                timeParts.Add($"{hours} {hoursText}{(hours == 1 ? "" : "s")}");
            }
            // When the gap has no days and no hours, minutes are always added, so an activity 30
            // seconds late reads "Late by 0 mins". A gap of 1 day, 0 hours and 5 minutes reads
            // "Late by 1 day and 5 mins".
            if (minutes > 0 || (days == 0 && hours == 0))
            {
                timeParts.Add($"{minutes} {minutesText}{(minutes == 1 ? "" : "s")}");
            }

            var readableDifference = timeParts.Count > 0 ? string.Join(andText, timeParts) : lessThanMinute;

            return (lateByPrefix + readableDifference, overduePriority);
        }
        else if (activityDateTime.Date == timezoneHelper.ConvertToLocalTime(utcNow, userTimeZone).Date) // Today
        {
            // For a deadline later today, only whole hours are shown. A deadline 45 minutes ahead
            // reads "Today after 0 hours", and 3 hours 50 minutes ahead reads "Today after 3
            // hours".
            var hours = timeDifference.Hours;
            return ($"{todayPrefix}{hours} {hoursText}{(hours == 1 ? "" : "s")}", upcomingPriority);
        }
        else if (activityDateTime.Date == timezoneHelper.ConvertToLocalTime(utcNow, userTimeZone).Date.AddDays(1)) // Tomorrow
        {
            // For tomorrow, the clock time is shown in 12-hour form with the current culture's
            // AM/PM designator, such as "Tomorrow at 09:05 AM".
            var time = activityDateTime.ToString("hh:mm tt");
            return (tomorrowPrefix + time, upcomingPriority);
        }
        else // Future days
        {
            // Deadlines two or more calendar days ahead show whole days and hours, with minutes
            // dropped. A gap of 3 days 4 hours 20 minutes gives "After 3 days and 4 hours", and 2
            // days exactly gives "After 2 days and 0 hours".
            var days = timeDifference.Days;
            var hours = timeDifference.Hours;
            return ($"{afterPrefix}{days} {daysText}{(days == 1 ? "" : "s")}{andText}{hours} {hoursText}{(hours == 1 ? "" : "s")}", upcomingPriority);
        }
    }
}
