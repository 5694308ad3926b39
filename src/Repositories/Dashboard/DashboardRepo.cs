/*
 * Builds two dashboard figures for the signed-in user: deal and activity counts over a time
 * window, and a revenue series comparing a current period with the one before it. Timezone, user
 * id and currency come from the token, and each method moves local dates to UTC before filtering.
 * CountDealsAndActivities picks which deals the caller may see from the account owner and the
 * "Dashboard" visibility level. GetUsersRevenue turns revenue rows into one value per period
 * label, converting dates back to local time so the labels follow the user's calendar.
 */
using Microsoft.EntityFrameworkCore;
using syreren.Configurations;
using syreren.DTO.Dashboard;
using syreren.DTO.SuperAdmin.ManageUsers;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Enums.RoleEnums;
using syreren.Utils.Enums.Dashboard;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;

namespace syreren.Repositories.Dashboard;

public partial class DashboardRepo : IDashboardRepo
{
    /// <summary>
    /// Counts the deals visible to the caller that belong to the given pipelines and were created
    /// or updated in the window, plus their activities in that window. It returns all zeros when no
    /// pipeline ids are given or no deal falls in the window.
    /// </summary>
    private async Task<DealsActivitiesResponseDto> CountDealsAndActivities(DateTime startDate, DateTime endDate, List<string> pipelineIds)
    {
        var userTimezone = _jwtToken.ExtractTimezone();
        var authUserId = _jwtToken.ExtractUserId();
        // The parent id is the owning account; when the caller is that account, every deal filed
        // under its id is visible.
        var parentId = await new ExtractParentId(_ctx).GetParentIdAsync(authUserId);
        var visibilityHelper = new GetVisibilityLevel(_ctx);
        var visibility = await visibilityHelper.GetVisibilityAsync(authUserId, "Dashboard");

        // The inputs are taken as the user's local time and moved to UTC before being compared
        // with deal and activity timestamps.
        startDate = _timezoneHelper.ConvertToUtc(startDate, userTimezone);
        endDate = _timezoneHelper.ConvertToUtc(endDate, userTimezone);

        List<Deal> allDeals = new List<Deal>();

        // Returning here, before any query, means a null or empty pipeline list never reaches the
        // database.
        if (pipelineIds == null || !pipelineIds.Any())
        {
            return new DealsActivitiesResponseDto
            {
                TotalDeals = 0,
                OpenDeals = 0,
                WonDeals = 0,
                LostDeals = 0,
                TotalActivities = 0,
                DealsWithoutActivities = 0,
                OverdueActivities = 0,
                CompletedActivities = 0
            };
        }

        // Callers who own the account or have All visibility see every deal of the parent id. Team
        // visibility sees deals linked to any of the caller's teams or assigned to the caller
        // directly. Any other level sees only deals assigned to the caller.
        if (parentId == authUserId || visibility == VisibilityLevel.All)
        {
            allDeals = await _ctx.Deals
                .Include(d => d.Board)
                .Include(d => d.Activities).ThenInclude(d => d.ActivityStatus)
                .Where(d => d.UserId == parentId)
                .ToListAsync();
        }
        else if (visibility == VisibilityLevel.Team)
        {
            // The team ids are loaded first so that Contains can be used inside the deal query
            // below.
            var TeamIds = await _ctx.UserTeams.Where(x => x.UserId == authUserId).Select(x => x.TeamId)
                .ToListAsync();
            allDeals = await _ctx.Deals
                .Include(d => d.DealTeams)
                .Include(d => d.Board)
                .Include(d => d.Activities).ThenInclude(d => d.ActivityStatus)
                .Where(d => d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId)) ||
                       d.DealUsers.Any(du => du.UserId == authUserId))
                .ToListAsync();
        }
        else
        {
            allDeals = await _ctx.Deals
                .Include(d => d.DealUsers)
                .Include(d => d.Board)
                .Include(d => d.Activities).ThenInclude(d => d.ActivityStatus)
                .Where(d => d.DealUsers.Any(du => du.UserId == authUserId))
                .ToListAsync();
        }

        // The pipeline filter runs in memory after loading. Guid.Parse throws FormatException for
        // any id that is not a GUID.
        if (pipelineIds != null && pipelineIds.Any())
        {
            var pipelineGuidIds = pipelineIds.Select(id => Guid.Parse(id)).ToList();
            allDeals = allDeals.Where(d => pipelineGuidIds.Contains(d.Board.PipelineId)).ToList();
        }

        // A deal counts if either its creation or its last update falls in the window, so an older
        // deal edited inside the window is included.
        var dealsInTimeFrame = allDeals
            .Where(d => d.CreatedAt.IsWithinDateRange(startDate, endDate) || d.UpdatedAt.IsWithinDateRange(startDate, endDate))
            .ToList();

        // Activities are taken only from deals already in the window, and each activity's own
        // timestamps must also fall in it.
        var activitiesInTimeFrame = dealsInTimeFrame.SelectMany(a => a.Activities)
            .Where(a => a.CreatedAt.IsWithinDateRange(startDate, endDate) || a.UpdatedAt.IsWithinDateRange(startDate, endDate))
            .ToList();

        // This changes Date on the loaded activity objects to local time, so the overdue check
        // compares it with the local DateTime.Today.
        activitiesInTimeFrame.ForEach(x => x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, userTimezone));

        // A deal's stage comes from its board name: "Won", "Loss", or open for any other name.
        // DealsWithoutActivities checks all of a deal's activities, not only those in the window.
        // An activity is overdue when its date is before today and its status is missing or
        // Active, and completed when its status is Closed.
        if (!dealsInTimeFrame.Any())
        {
            return new DealsActivitiesResponseDto
            {
                TotalDeals = 0,
                OpenDeals = 0,
                WonDeals = 0,
                LostDeals = 0,
                TotalActivities = 0,
                DealsWithoutActivities = 0,
                OverdueActivities = 0,
                CompletedActivities = 0
            };
        }

        // Calculate metrics for the filtered deals
        return new DealsActivitiesResponseDto
        {
            TotalDeals = dealsInTimeFrame.Count(),
            OpenDeals = dealsInTimeFrame.Count(od => od.Board.Name != "Won" && od.Board.Name != "Loss"),
            WonDeals = dealsInTimeFrame.Count(wd => wd.Board.Name == "Won"),
            LostDeals = dealsInTimeFrame.Count(ld => ld.Board.Name == "Loss"),
            TotalActivities = activitiesInTimeFrame.Count,
            DealsWithoutActivities = dealsInTimeFrame.Count(d => !d.Activities.Any()),
            OverdueActivities = activitiesInTimeFrame
                .Count(a => a.Date.Date < DateTime.Today && (a.ActivityStatus == null || a.ActivityStatus.StatusType == ActivityStatusType.Active)),
            CompletedActivities = activitiesInTimeFrame
                .Count(a => a.ActivityStatus != null && a.ActivityStatus.StatusType == ActivityStatusType.Closed)
        };
    }

    /// <summary>
    /// Builds a per-period revenue series for the current range and a percentage change against the
    /// previous range. When both FilterBy and StartDate/EndDate are set, the explicit range wins
    /// because its block runs second and overwrites the dates.
    /// </summary>
    public async Task<ResponseType> GetUsersRevenue(DashboardFilteringDto dto)
    {
        try
        {
            var userCurrency = _jwtToken.ExtractCurrency();
            var userTimezone = _jwtToken.ExtractTimezone();
            List<string> categories = null;
            // The duration stays 0 unless an explicit range is given, and it is passed to
            // FormatDateForGrouping to choose the label format.
            double? duration = 0;
            List<double> revenues = new();

            DateTime currentStartDate = DateTime.MinValue;
            DateTime currentEndDate = DateTime.MinValue;
            DateTime previousStartDate = DateTime.MinValue;
            DateTime previousEndDate = DateTime.MinValue;

            if (dto.FilterBy.HasValue)
            {
                (currentStartDate, currentEndDate, previousStartDate, previousEndDate) = GetFilteredDates(dto.FilterBy.Value);
                currentStartDate = _timezoneHelper.ConvertToUtc(currentStartDate, userTimezone);
                currentEndDate = _timezoneHelper.ConvertToUtc(currentEndDate, userTimezone);
                previousStartDate = _timezoneHelper.ConvertToUtc(previousStartDate, userTimezone);
                previousEndDate = _timezoneHelper.ConvertToUtc(previousEndDate, userTimezone);
            }
            if (dto.StartDate.HasValue && dto.EndDate.HasValue)
            {
                var startDate = dto.StartDate.Value;
                // The start is cut to midnight and the end is pushed to the last tick of its day,
                // so an end of 14:30 becomes 23:59:59.9999999 and the whole day is included.
                var combinedStartDate = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);

                var endDate = dto.EndDate.Value;
                var endDateOnly = endDate.Date;
                var combinedEndDate = endDateOnly.AddDays(1).AddTicks(-1);

                currentStartDate = _timezoneHelper.ConvertToUtc(combinedStartDate, userTimezone);
                currentEndDate = _timezoneHelper.ConvertToUtc(combinedEndDate, userTimezone);

                (previousStartDate, previousEndDate) = GetPreviousPeriod(combinedStartDate, combinedEndDate);
                // The previous period is worked out from the local bounds and only then converted,
                // so both periods follow the same local calendar days.
                previousStartDate = _timezoneHelper.ConvertToUtc(previousStartDate, userTimezone);
                previousEndDate = _timezoneHelper.ConvertToUtc(previousEndDate, userTimezone);
            }


            // Fetch revenue for the filter-based date range
            var currentRevenue = await GetRevenueByUsers(currentStartDate, currentEndDate, dto.RevenueUserTeamId);
            // Both periods use the same user or team filter, and the indicator compares their
            // summed totals.
            var previousFilteredRevenue = await GetRevenueByUsers(previousStartDate, previousEndDate, dto.RevenueUserTeamId);
            // Calculate percentage change between filtered and previous period revenue
            var indicator = CalculatePercentageChange(
                currentRevenue.Sum(r => r.TotalAmount),
                previousFilteredRevenue.Sum(r => r.TotalAmount));



            if (dto.FilterBy.HasValue)
            {

                // The bounds go back to local time so that the generated category labels match the
                // user's dates.
                currentStartDate = _timezoneHelper.ConvertToLocalTime(currentStartDate, userTimezone);
                currentEndDate = _timezoneHelper.ConvertToLocalTime(currentEndDate, userTimezone);
                categories = GenerateCategoriesByFilter(dto.FilterBy.Value, currentStartDate, currentEndDate);
            }
            if (dto.StartDate.HasValue && dto.EndDate.HasValue)
            {
                // If FilterBy was also set, its block has already converted these bounds, and
                // converting them a second time would shift them by the offset again.
                if (!dto.FilterBy.HasValue)
                {
                    currentStartDate = _timezoneHelper.ConvertToLocalTime(currentStartDate, userTimezone);
                    currentEndDate = _timezoneHelper.ConvertToLocalTime(currentEndDate, userTimezone);
                }

                categories = GenerateCategoriesByDateRange(currentStartDate, currentEndDate);
                // A range from midnight of the first day to the last tick of the seventh day gives
                // just under 7 days.
                duration = (currentEndDate - currentStartDate).TotalDays;
            }

            // Each label takes the first revenue row whose parsed Date formats to that label, or 0
            // if there is none, so the series keeps the same order as the categories.
            foreach (var category in categories)
            {
                var revenue = currentRevenue
                    .FirstOrDefault(rev => FormatDateForGrouping(
                        DateTime.Parse(rev.Date),
                        dto.FilterBy,
                        duration) == category)?.TotalAmount ?? 0;

                revenues.Add(revenue);
            }
            // Chart values are rounded to whole units, while the total sums the unrounded values
            // and shows two decimals after the first element of the currency claim.
            return new ResponseType
            {
                StatusCode = 200,
                Message = "Revenue fetch successfully",
                Data = new
                {
                    period = categories,
                    revenue = revenues.Select(r => Math.Round(r, 0)).ToList(),
                    totalRevenue = $"{userCurrency[0]} {revenues.Sum():N2}",
                    indicator,
                }
            };
        }
        catch (Exception e)
        {
            // Any exception becomes a 500 response carrying the inner exception's message when
            // there is one.
            return new ResponseType
            {
                StatusCode = 500,
                Message = e.InnerException?.Message ?? e.Message
            };
        }
    }
}
