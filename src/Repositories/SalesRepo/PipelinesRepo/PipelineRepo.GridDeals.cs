/*
 * Builds the board list for a pipeline's grid view, with a count of the deals on each board.
 * GetGridDeals loads the pipeline through GetPipeline, which can narrow boards and deals by an
 * activity filter. It then gets the IDs of deals the user may see and that pass the deal filter
 * from GetDealIds, and trims each board's deals to those IDs with AttachBoardDataToDeals before
 * mapping the boards. Each step replaces the board deal collections on the loaded entities, so
 * later steps work on the narrowed lists. The remaining helpers turn deal dates into the user's
 * local time and load deals by ID with their tags, contacts or organization, without tracking.
 */
using System.Security.Claims;
using AutoMapper;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using RoleEnums = syreren.Utils.Enums.RoleEnums;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    //get detail state pipline
    private async Task<PipelineDetailResponse> GetGridDeals(
    Guid pipelineId,
    Guid parentId,
    string activityType,
    DealFilterBy? filter)
    {
        var pipelineResponse = new PipelineDetailResponse();

        var authUserId = _jwt.ExtractUserId();
        // The "Deals" visibility level decides in GetDealIds whether the user counts all deals,
        // team deals or only their own.
        var visibility = await new GetVisibilityLevel(_context).GetVisibilityAsync(authUserId, "Deals");

        // Fetch pipeline data
        var pipeline = await GetPipeline(pipelineId, parentId, activityType);
        // If no pipeline matches both IDs, the empty response is returned with no boards set.
        if (pipeline == null) return pipelineResponse;

        // Fetch deal IDs
        var dealIds = await GetDealIds(pipeline, authUserId, parentId, visibility, filter);

        // Attach board data to deals
        pipeline.Boards = AttachBoardDataToDeals(dealIds, pipeline.Boards);

        // Map to response DTO
        pipelineResponse.Boards = (from board in pipeline.Boards.OrderBy((b) => b.Index)
                                   select new PipelineBoardResponseDto
                                   {
                                       // DealCount counts only the deals that survive both the
                                       // activity filter and the ID trimming. Boards emptied by an
                                       // activity filter were already removed, so they do not
                                       // appear at all.
                                       Id = board.Id,
                                       Name = board.Name,
                                       Color = board.Color,
                                       Index = board.Index,
                                       PipelineId = board.PipelineId,
                                       DealCount = board?.Deals?.Count
                                   }).ToList();

        return pipelineResponse;
    }

    private async Task<Pipeline> GetPipeline(
        Guid pipelineId,
        Guid parentId,
        string activityType)
    {
        // The timezone lets activity times be compared within the user's own local day rather than
        // in UTC.
        var userTimezone = _jwt.ExtractTimezone();

        // Each Include chain repeats Boards and Deals to reach a different deal navigation.
        // AsSplitQuery loads them as separate queries, and the pipeline must belong to parentId.
        var pipeline = await _context.Pipelines
                                     .Include(p => p.Boards)
                                     .ThenInclude(b => b.Deals)
                                     .ThenInclude(d => d.Activities)
                                     .Include(p => p.Boards)
                                     .ThenInclude(b => b.Deals)
                                     .ThenInclude(d => d.DealTeams)
                                     .Include(p => p.Boards)
                                     .ThenInclude(b => b.Deals)
                                     .ThenInclude(d => d.DealUsers)
                                     .Include(p => p.Boards)
                                     .ThenInclude(b => b.Deals)
                                     .ThenInclude(d => d.DealReasons)
                                     .ThenInclude(d => d.Reason)
                                     .AsSplitQuery()
                                     .FirstOrDefaultAsync(p => p.UserId == parentId && p.Id == pipelineId);

        if (pipeline == null) return pipeline;

        // Any other activityType, null included, falls to default and keeps every board and deal.
        switch (activityType)
        {
            // This filter drops boards named Won or Loss. It keeps deals with an activity whose
            // end (Date plus EndTime, or Date alone) falls on today's local date and is still
            // later than now. For example, at 14:00 local an activity ending at 16:00 today
            // qualifies, but one ending at 09:00 does not. Boards left without deals are removed.
            case "today-activities":
                pipeline.Boards = [.. pipeline.Boards.Where((b) => b.Name != "Won" && b.Name != "Loss").Select((b) => { 
                    b.Deals = [.. b.Deals.Where((d) => d.Activities is not null && d.Activities.Any((a)=> (a.EndTime is not null ? _timezoneHelper.ConvertToLocalTime(a.Date.Add(a.EndTime!.Value.ToTimeSpan()), userTimezone).Date : _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone).Date) == _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, userTimezone).Date && (a.EndTime is not null ? _timezoneHelper.ConvertToLocalTime(a.Date.Add(a.EndTime!.Value.ToTimeSpan()), userTimezone) : _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone)) > _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, userTimezone)))]; return b; }).Where((b)=> b.Deals.Any())];
                break;
            // This filter drops Won and Loss boards, keeps only deals that have no activities and
            // removes boards left empty.
            case "without-activities":
                pipeline.Boards = [.. pipeline.Boards.Where((b) => b.Name != "Won" && b.Name != "Loss").Select((b) => { 
                    b.Deals = [.. b.Deals.Where((d) => !d.Activities.Any())]; return b; }).Where((b)=> b.Deals.Any())];
                break;
            // This filter keeps deals with an activity that has no status or an Active status and
            // whose end moment is already past in local time. For example, an active activity
            // dated yesterday with no EndTime counts.
            case "overdue":
                pipeline.Boards = [.. pipeline.Boards.Where((b) => b.Name != "Won" && b.Name != "Loss").Select((b) => { 
                    b.Deals = [.. b.Deals.Where((d) => d.Activities is not null && d.Activities.Any((a)=> (a.ActivityStatus is null || a.ActivityStatus?.StatusType is ActivityStatusType.Active) && (a.EndTime is not null ? _timezoneHelper.ConvertToLocalTime(a.Date.Add(a.EndTime!.Value.ToTimeSpan()), userTimezone) : _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone)) < _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, userTimezone)))]; return b; }).Where((b)=> b.Deals.Any())];
                break;
            default:
            break;
        }
        
        return pipeline;
    }

    private async Task<List<Guid>> GetDealIds(
        Pipeline pipeline,
        Guid authUserId,
        Guid parentId,
        RoleEnums.VisibilityLevel visibility,
        DealFilterBy? filter)
    {
        // Team IDs only matter for Team visibility, but they are fetched on every call.
        var TeamIds = await _context.UserTeams
                                    .Where(ut => ut.UserId == authUserId)
                                    .Select(ut => ut.TeamId)
                                    .ToListAsync();

        // The pipeline owner (authUserId == parentId) and All visibility see every deal. Team
        // visibility sees deals linked to any of the user's teams or to the user directly. Any
        // other level sees only deals listed in the user's DealUsers.
        var deals = authUserId == parentId || visibility == RoleEnums.VisibilityLevel.All
                    ? pipeline.Boards.SelectMany(b => b.Deals)
                    : pipeline.Boards
                              .SelectMany(b => b.Deals)
                              .Where(d => visibility == RoleEnums.VisibilityLevel.Team
                                          ? (d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId)) ||
                                             d.DealUsers.Any(du => du.UserId == authUserId))
                                          : d.DealUsers.Any(du => du.UserId == authUserId));

        // Fetch deals with their associated IDs
        var dealsQuery = await ApplyDealFilterBy(deals.AsQueryable(), filter, authUserId, parentId);
        // The IDs are read from the in-memory deal sequence after ApplyDealFilterBy has narrowed
        // it.
        var dealIds = dealsQuery.Select(d => d.Id).ToList();

        return dealIds;
    }

    private ICollection<Board> AttachBoardDataToDeals(
        List<Guid> dealIds,
        ICollection<Board> boards)
    {
        foreach (var board in boards)
        {
            // This replaces each board's Deals with the deals whose ID is in the list and returns
            // the same collection it was given.
            board.Deals = board.Deals.Where(deal => dealIds.Contains(deal.Id)).ToList();
        }

        return boards;
    }

    // Updates pipeline deals to local time using the timezone helper
    private void UpdatePipelineDealsToLocalTime(IEnumerable<Board> boards, string userTimezone, string userDateFormat, string userTimeFormat)
    {
        foreach (var board in boards)
        {
            // Deals are sorted newest first by CreatedAt before their dates are converted.
            var deals = board.Deals
              .OrderByDescending(d => d.CreatedAt)
              .ToList();

            // ClosingDate is converted separately, only for deals that have one.
            deals.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);
            deals.Where((d) => d.ClosingDate != null).ToList()
                 .ForEach((d) => d.ClosingDate = _timezoneHelper.ConvertToLocalTime(d.ClosingDate, userTimezone));

            // Deals whose BoardId differs from this board are dropped, and the rest are stored
            // newest first.
            board.Deals = [.. deals.Where(d => d.BoardId == board.Id)
                  .OrderByDescending(d => d.CreatedAt)];
        }
    }

    // Helper methods to fetch complete deal details
    private async Task<List<Deal>> GetDealsWithTagsAsync(List<Guid> dealIds) =>
        await _context.Deals.AsNoTracking().Where(d => dealIds.Contains(d.Id)).Include(d => d.DealTags).ThenInclude(dt => dt.Tag).ToListAsync();

    /// <summary>
    /// Loads untracked deals by ID with their contacts and each contact's organization; an empty ID
    /// list yields an empty list.
    /// </summary>
    private async Task<List<Deal>> GetDealsWithContactsAsync(List<Guid> dealIds) =>
        await _context.Deals.AsNoTracking().Where(d => dealIds.Contains(d.Id)).Include(d => d.ContactDeals).ThenInclude(cd => cd.Contact).ThenInclude(c => c.Organization).ToListAsync();

    /// <summary>
    /// Loads untracked deals by ID with only the deal's own organization included.
    /// </summary>
    private async Task<List<Deal>> GetDealsWithOrganizationAsync(List<Guid> dealIds) =>
        await _context.Deals.AsNoTracking().Where(d => dealIds.Contains(d.Id)).Include(d => d.Organization).ToListAsync();
}
