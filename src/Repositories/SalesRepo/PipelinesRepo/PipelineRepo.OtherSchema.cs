/*
 * Reads and changes sales pipelines, their boards (stages), the deals on those boards, and the
 * user and team links that decide who sees a pipeline, all through the shared EF Core context
 * _context, with _mapper turning projected deal rows into response DTOs. Visibility checks are
 * repeated in each method: Team level matches team link rows, other levels match user link rows,
 * and Organization skips the check in every method that takes a visibility level except
 * ListPipelineAsync, which treats it like a user-level caller. A lookup that finds no pipeline
 * throws KeyNotFoundException before any projection or change. Most write methods load the
 * pipeline with its Children, branch on ParentId, and for a top-level pipeline carry the change
 * down to the loaded children before SaveChangesAsync persists it. The two deal-table methods
 * share BuildOrdering, which checks a dotted sort path against the entity type and returns the
 * text ordering passed to the string overload of OrderBy.
 */
using AutoMapper;
using Azure;
using syreren.DTO.Common;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Response;
using syreren.DTO.Sales.PipelineDto.DealDto;
using syreren.DTO.Sales.PipelineDto.DealDto.Response;
using syreren.DTO.Sales.PipelineDto.Request;
using syreren.Exceptions;
using syreren.Helpers;
using syreren.Helpers.Bot;
using syreren.Helpers.Common.Activities;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Messages;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Reflection;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// Checks the caller's sort before it reaches a query. Each dot-separated segment of
        /// order_field must name a public instance property, matched case-insensitively, on the
        /// type reached so far. For T = Deal, the path "Board.Name" checks Deal.Board and then Name
        /// on the board type. The first segment that does not resolve throws ArgumentException, and
        /// in both callers this happens before any database call.
        /// </summary>
        private static string BuildOrdering<T>(IQueryable<T> source, string order_field, string order)
        {
            Type type = typeof(T);
            // A null or blank order_field becomes a single empty segment, GetProperty finds no
            // property named "", and the method throws, so a sort field is always required.
            // Trimming applies to the whole string only, so "Board. Name" leaves the segment "
            // Name", which does not resolve.
            foreach (var segment in (order_field ?? string.Empty).Trim().Split('.'))
            {
                var property = type.GetProperty(segment, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)
                    ?? throw new ArgumentException("Unknown sort field.", nameof(order_field));
                // Moving to the property's type lets the next segment be checked against the
                // related entity. A collection property moves to the collection type itself, not
                // to its element type.
                type = property.PropertyType;
            }

            // After trimming, the direction may be empty or one of asc, ascending, desc or
            // descending in any casing. A null order counts as empty, and any other word, such as
            // "down", throws ArgumentException.
            var direction = order?.Trim() ?? string.Empty;
            if (direction.Length != 0 &&
                !direction.Equals("asc", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("ascending", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("desc", StringComparison.OrdinalIgnoreCase) &&
                !direction.Equals("descending", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Unknown sort order.", nameof(order));

            // The null-forgiving operator holds because a null order_field has already thrown in
            // the loop. The direction keeps the caller's casing: order_field " createdAt " with
            // order "DESC" gives "createdAt DESC", and an empty order gives "createdAt " with a
            // trailing space.
            return order_field!.Trim() + " " + direction;
        }

        /// <summary>
        /// Lists top-level, non-deleted pipelines visible to authUserId, newest CreatedAt first.
        /// IsPin falls back to false when the user has no settings row. Index uses the user's
        /// settings row when one exists; the int? cast makes FirstOrDefault yield null otherwise,
        /// so the pipeline's own Index is used. Children lists only the children visible to the
        /// user, each with its own pin flag.
        /// </summary>
        public async Task<List<ViewPipelineDto>> ListPipelineAsync(Guid authUserId, List<Guid> TeamIds, RoleEnums.VisibilityLevel visibility)
        {
            // A parent is kept when any child is visible, or when it has no children and is itself
            // visible. At Team level, visible means a team link in TeamIds or a user link for
            // authUserId; at every other level, Organization included, only the user link counts.
            // So a parent linked to the user whose two children are both unlinked is left out,
            // because the no-children branch does not apply to it.
            var pipelines = await _context.Pipelines.Where(p => !p.IsDeleted && !p.ParentId.HasValue &&
                (p.Children.Any(child => visibility == RoleEnums.VisibilityLevel.Team ?
                    child.PipelineTeams.Any(ct => TeamIds.Contains(ct.TeamId)) || child.PipelineUsers.Any(cu => cu.UserId == authUserId) :
                    child.PipelineUsers.Any(cu => cu.UserId == authUserId)) ||
                (p.Children.Count == 0 && (visibility == RoleEnums.VisibilityLevel.Team ?
                    p.PipelineTeams.Any(pt => TeamIds.Contains(pt.TeamId)) || p.PipelineUsers.Any(pu => pu.UserId == authUserId) :
                    p.PipelineUsers.Any(pu => pu.UserId == authUserId)))))
                .OrderByDescending(p => p.CreatedAt)
                .Include(x => x.UserPipelineSettings).ThenInclude(x => x.User)
                .Include(x => x.PipelineUsers)
                .Include(x => x.PipelineTeams)
            .Select(pipeline => new ViewPipelineDto
            {
                Id = pipeline.Id,
                Name = pipeline.Name,
                IsPin = pipeline.UserPipelineSettings.Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id).Select(p => p.IsPin).FirstOrDefault(),
                Teams = pipeline.PipelineTeams != null ? pipeline.PipelineTeams.Select(pt => new PipelineTeamDto { TeamId = pt.TeamId, Name = pt.Team.Name }).ToList() : null,
                Users = pipeline.PipelineUsers != null ? pipeline.PipelineUsers.Select(pu => new PipelineUserDto { UserId = pu.UserId, Name = pu.User.Name }).ToList() : null,
                Index = pipeline.UserPipelineSettings.Where(ups => ups.UserId == authUserId && ups.PipelineId == pipeline.Id)
                    .Select(ups => (int?)ups.Index).FirstOrDefault() ?? pipeline.Index,
                Children = pipeline.Children.Where(child => visibility == RoleEnums.VisibilityLevel.Team ?
                        child.PipelineTeams.Any(ct => TeamIds.Contains(ct.TeamId)) || child.PipelineUsers.Any(cu => cu.UserId == authUserId) :
                        child.PipelineUsers.Any(cu => cu.UserId == authUserId))
                    .Select(child => new PipelineChildrens
                    {
                        Id = child.Id,
                        Name = child.Name,
                        IsPin = child.UserPipelineSettings
                            .Where(p => p.UserId == authUserId && p.PipelineId == child.Id)
                            .Select(p => p.IsPin).FirstOrDefault(),
                        ParentId = child.ParentId
                    }).ToList()
            })
            .ToListAsync();

            return pipelines;
        }

        /// <summary>
        /// Returns the user and team links of one pipeline as a single DTO. No visibility or
        /// soft-delete filter is applied to the pipeline or to its link rows, and a null
        /// ProfilePictureURL becomes an empty string.
        /// </summary>
        public async Task<List<PipelineUserTeamResponseDto>> PipelineUsersTeamListAsync(Guid pipelineId)
        {
            var response = await _context.Pipelines
            .Where(pu => pu.Id == pipelineId)
            .Select(pu => new PipelineUserTeamResponseDto
            {
                Users = pu.PipelineUsers.Select(x => new UserPipelineDto
                {
                    Id = x.UserId,
                    Name = x.User.Name,
                    Email = x.User.Email,
                    ImageUrl = x.User.ProfilePictureURL ?? string.Empty
                }).ToList(),
                Teams = pu.PipelineTeams.Select(x => new TeamPipelineDto
                {
                    Id = x.TeamId,
                    Name = x.Team.Name
                }).ToList()
            }).FirstOrDefaultAsync();

            // FirstOrDefaultAsync yields null only when no pipeline has this id, which becomes
            // KeyNotFoundException. A pipeline without links still returns two empty lists.
            if (response == null)
                throw new KeyNotFoundException(ErrorMessages.NotFound);

            return response;
        }

        /// <summary>
        /// Stores new Position values for the boards named in the request, touching only boards of
        /// pipelineId that are not soft-deleted.
        /// </summary>
        public async Task UpdatePipelineBoardPositionAsync(UpdatePipelineBoardPositionRequestDto updatePipelineBoardPositionRequestDto, Guid pipelineId)
        {
            var boards = updatePipelineBoardPositionRequestDto.Boards;

            // Each requested board runs its own query, so n entries cost n round trips. A board
            // that is deleted, belongs to another pipeline or does not exist yields no element and
            // is skipped without error. For each match, a stub Board is built from the request
            // alone, carrying its Id, the requested Position and the current UTC time.
            var board = boards.SelectMany(board => _context.Boards
                .Where(b => b.Id == board.Id && b.PipelineId == pipelineId && !b.IsDeleted)
                .AsEnumerable().Select(b => new Board { Id = board.Id, Position = board.Position, UpdatedAt = DateTime.UtcNow })).ToList();

            foreach (var b in board)
            {
                _context.Boards.Attach(b);
                _context.Entry(b).Property(x => x.Position).IsModified = true;
                _context.Entry(b).Property(x => x.UpdatedAt).IsModified = true;
            }
            // All stubs prepared in the loop are written by this one save.
            await _context.SaveChangesAsync();
        }
        /// <summary>
        /// Loads one pipeline and fills its computed summary fields: start-board counts and value
        /// within the window, untouched-deal counts, all board ids, and per-stage count and value
        /// for stages not in closedStage. days sets the window: days = 7 puts cutoffDate exactly
        /// 168 hours before now, and days = 0 puts it at now.
        /// </summary>
        public async Task<Pipeline> PipelineDetailsAsync(Guid pipelineId, int days, Guid userId,
           RoleEnums.VisibilityLevel visibility, List<Guid> closedStage)
        {
            DateTime currentDate = DateTime.UtcNow;
            DateTime cutoffDate = currentDate.AddDays(-days);

            var pipelineQuery = _context.Pipelines.Where(pu => pu.Id == pipelineId && !pu.IsDeleted);
            // Organization level skips the access check. At Team level the id passed as userId is
            // matched against TeamId of the pipeline's team links; otherwise it is matched against
            // UserId of its user links. A pipeline that fails the check is reported as not found
            // rather than forbidden.
            if (visibility != RoleEnums.VisibilityLevel.Organization)
            {
                if (visibility == RoleEnums.VisibilityLevel.Team)
                    pipelineQuery = pipelineQuery.Where(pu => pu.PipelineTeams.Any(x => x.TeamId == userId));
                else
                    pipelineQuery = pipelineQuery.Where(pu => pu.PipelineUsers.Any(x => x.UserId == userId));
            }

            var pipeline = await pipelineQuery.FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // A deferred query, not run here: open (not done) deals of this pipeline visible at
            // the caller's level, using the same TeamId-versus-userId matching as above. It is
            // consumed only inside the activities query below, so it executes as part of that SQL.
            var filteredDeals = _context.Deals.Where(d => d.PipelineId == pipelineId && (visibility == RoleEnums.VisibilityLevel.Organization || (visibility == RoleEnums.VisibilityLevel.Team ? d.DealTeams.Any(x => x.TeamId == userId) : d.DealUsers.Any(p => p.UserId == userId))) && !d.IsDone);

            // NewDealCount is a comma-joined list with one number per non-deleted default-start
            // board of this pipeline that holds at least one deal. Each number counts that board's
            // deals created on or after cutoffDate; on a board not named "new" in any casing, only
            // done deals count. Two such boards with 3 and 0 qualifying deals give "3,0"; no start
            // board with deals gives an empty string. These counts read every deal on the board,
            // without the visibility filter.
            pipeline.NewDealCount = string.Join(",", await _context.Boards.Where(b => b.PipelineId == pipelineId && b.IsDefaultStart && !b.IsDeleted).Include(b => b.Deals).Where(b => b.Deals.Count != 0).Select(b => b.Deals.Where(d => d.CreatedAt >= cutoffDate && (b.Name.ToLower() == "new" || d.IsDone)).Count()).ToListAsync());

            // Loads the open activities that have a due date, taken from deals that pass
            // filteredDeals and sit on non-deleted boards of this pipeline outside closedStage.
            // Full Activity entities are materialized because their Date is adjusted in memory
            // next.
            var pipelineActivities = await _context.Boards
                 .Where(b => b.PipelineId == pipelineId &&
                             !closedStage.Contains(b.Id) &&
                             !b.IsDeleted)
                 .SelectMany(b => filteredDeals.Where(d => b.Deals.Contains(d)).SelectMany(d => d.Activities))
                 .Where(x => x.DueDate != null)
                 .Where(x => !x.IsDone)
                 .ToListAsync();

            // Converts each activity's Date to the timezone carried in the caller's JWT. DueDate
            // is left as stored, and the grouping below reads DueDate.
            pipelineActivities.ForEach(x => x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, _jwt.ExtractTimezone()));

            // Groups the activities by the calendar day of DueDate and counts each group, in
            // ascending day order. Due times of 09:00 and 17:00 on one day plus one activity due
            // the next day give two entries, with counts 2 and 1.
            var PipelineActivityDuesCount = pipelineActivities
                 .GroupBy(x => x.DueDate!.Value.Date)
                 .Select(group => new PipelineActivity
                 {
                     Day = group.Key,
                     Count = group.Count(),
                 })
                 .OrderBy(x => x.Day)
                 .ToList();

            // UntouchedDealCount uses the same boards and name rule as NewDealCount but counts
            // deals last updated at or before cutoffDate. With days = 30, a deal untouched for 31
            // days counts and one updated yesterday does not.
            pipeline.UntouchedDealCount = string.Join(",", await _context.Boards.Where(b => b.PipelineId == pipelineId && b.IsDefaultStart && !b.IsDeleted).Include(b => b.Deals).Where(b => b.Deals.Count != 0).Select(b => b.Deals.Where(d => d.UpdatedAt <= cutoffDate && (b.Name.ToLower() == "new" || d.IsDone)).Count()).ToListAsync());

            // DealValue sums DealValue over exactly the deals NewDealCount counts, one sum per
            // board, joined with commas. Two start boards summing 1500 and 0 give "1500,0".
            pipeline.DealValue = string.Join(",", await _context.Boards.Where(b => b.PipelineId == pipelineId && !b.IsDeleted && b.IsDefaultStart).Include(b => b.Deals).Where(b => b.Deals.Count != 0).Select(b => b.Deals.Where(d => d.CreatedAt >= cutoffDate && (b.Name.ToLower() == "new" || d.IsDone)).Sum(d => d.DealValue)).ToListAsync());

            // BoardsIds covers every non-deleted board of the pipeline, closing stages included,
            // in no guaranteed order.
            pipeline.BoardsIds = await _context.Boards.Where(b => b.PipelineId == pipelineId && !b.IsDeleted)
                .Select(b => b.Id).ToListAsync();

            // Produces one KPI entry per non-deleted board outside closedStage. Grouping a board's
            // deals on the constant 1 puts them all in one group, so Count and Sum come from a
            // single aggregate. A board without deals has no group, FirstOrDefault gives null, and
            // the ?? supplies zeros. A board with deals of 100 and 250 yields Count 2 and Amount
            // 350; every deal on the board is counted.
            var stageKpis = await _context.Boards
                .Where(b => b.PipelineId == pipelineId && !closedStage.Contains(b.Id) && !b.IsDeleted)
                .Select(x => x.Deals.GroupBy(d => 1).Select(deals => new DealStageKPIs
                {
                    Count = deals.Count(),
                    Amount = deals.Sum(x => x.DealValue)
                }).FirstOrDefault() ?? new DealStageKPIs { Count = 0, Amount = 0 })
                .ToListAsync();

            // WeightedDealValue is the plain sum of the per-stage amounts, with no
            // close-probability factor: amounts of 350, 0 and 120 give 470.
            pipeline.WeightedDealValue = stageKpis.Sum(x => x.Amount);
            pipeline.DealStageKpis = stageKpis;
            // UntouchedDayCount echoes the window, so the caller knows which days value the counts
            // above used.
            pipeline.UntouchedDayCount = days;

            return pipeline;
        }

        /// <summary>
        /// Returns one page of deals for a single stage, limited to deals visible at the caller's
        /// level and matching the search text. The result is a one-element stage list, or an empty
        /// list when the page has no rows.
        /// </summary>
        public async Task<List<DealsPerStageDto>> PipelineDealsDataAsync(Guid pipelineId, Guid stage_id, int page, int limit,
            Guid user_id, RoleEnums.VisibilityLevel visibility, string search, string order, string order_field)
        {
            // A deferred base query of the deals the caller may see. Organization level gets all
            // deals, Team level gets deals with a team link whose TeamId equals user_id, and any
            // other level gets deals with a user link for user_id. It is composed into the
            // SelectMany below rather than run on its own.
            var roleBasedDealFilter = visibility switch
            {
                RoleEnums.VisibilityLevel.Organization => _context.Deals,
                RoleEnums.VisibilityLevel.Team =>
                    _context.Deals.Where(d =>
                        d.DealTeams.Any(du => du.TeamId == user_id)),
                _ =>
                    _context.Deals.Where(d =>
                        d.DealUsers.Any(du => du.UserId == user_id))
            };
            // Validating the sort first means a bad order_field or order fails with
            // ArgumentException before the pipeline lookup, so such a request never reaches the
            // database.
            var ordering = BuildOrdering(roleBasedDealFilter, order_field, order);
            // The pipeline is fetched to check that it exists and to read ClosingStages, which the
            // projection checks each deal's BoardId against. No visibility check applies to the
            // pipeline itself.
            var pipeline = await _context.Pipelines.Where(x => x.Id == pipelineId && !x.IsDeleted).FirstOrDefaultAsync() ?? throw new KeyNotFoundException(ErrorMessages.NotFound);
            // The stage must be a non-deleted board of this pipeline. Its deals must be
            // non-deleted with Contact.IsDeleted false. When search is non-empty, a deal must also
            // contain it in its name or its contact's name, compared after ToLower on both sides.
            // Paging is 1-based and follows the validated ordering: page 3 with limit 20 skips 40
            // rows and takes up to 20.
            var deals = await _context.Boards.Where(x => x.PipelineId == pipelineId && x.Id == stage_id && !x.IsDeleted)
            .SelectMany(d => roleBasedDealFilter.Where(dl => dl.BoardId == d.Id && !dl.IsDeleted && dl.Contact.IsDeleted == false &&
             (string.IsNullOrEmpty(search) || dl.Name.ToLower().Contains(search.ToLower()) || (dl.Contact != null && dl.Contact.Name.ToLower().Contains(search.ToLower()))))
            .OrderBy(ordering)
            .Skip((page - 1) * limit).Take(limit))

            .Include(d => d.Activities).ThenInclude(d => d.ActivityUsers)
            .Include(d => d.Tags).ThenInclude(d => d.Tag)
            .Include(d => d.DealUsers).ThenInclude(d => d.User)
            .Include(d => d.DealReason)
            .Include(d => d.ContactDeals).ThenInclude(d => d.Contact).ThenInclude(d => d.ContactRole)
            .Include(d => d.DealTeams).ThenInclude(d => d.Team)
            .Select(dealList => new GetDealTableResponseDto
            {
                ExpectedClose = dealList.ExpectedClose,
                Id = dealList.Id,
                Name = dealList.Name,
                DealValue = dealList.DealValue,
                StageName = dealList.Board.Name,
                Tags = dealList.Tags.Select(x => x.Tag.Name).ToList(),
                DealOwner = dealList.DealUsers.Select(dlUsr => new GetDealTableUserResponseDto
                {
                    Id = dlUsr.User.Id,
                    Name = dlUsr.User.Name,
                    Email = dlUsr.User.Email,
                    ProfilePictureURL = dlUsr.User.ProfilePictureURL
                }).FirstOrDefault(),
                DealTeam = dealList.DealTeams.Select(dlTeam => new GetDealTableTeamResponseDto
                {
                    Id = dlTeam.Team.Id,
                    Name = dlTeam.Team.Name
                }).FirstOrDefault(),
                ActivityCount = dealList.Activities.Where(x => x.IsDone == false).Count(),
                ActivityDate = dealList.Activities.Where(x => x.IsDone == false).Select(x => new DateTime?(x.Date)).FirstOrDefault(),
                ActivityDone = dealList.Activities.Where(x => x.IsDone == true).Count(),
                ActivityOverDue = dealList.Activities.Where(x => x.IsDone == false && x.DueDate < DateTime.UtcNow).Count(),
                DealReason = dealList.DealReason != null ? dealList.DealReason.Reason : string.Empty,
                ContactName = dealList.ContactDeals == null ? string.Empty : dealList.ContactDeals.Where(ct => ct.IsPrimary == true).Select(ct => ct.Contact.Name).FirstOrDefault(),
                IsStageClosed = !(!pipeline.ClosingStages.Contains(dealList.BoardId)),
                CompanyName = dealList.BusinessOrganization == null ? string.Empty : dealList.BusinessOrganization.Name,
                WeightedPrice = (dealList.DealValue * ((decimal?)dealList.Board.CloseProbability ?? 1m)) / 100m,
                StageStatus = string.Format("Stage - {0}, Status - {1}", dealList.Board.Name, dealList.IsDone ? dealList.LostStatus != null && dealList.LostStatus == true ? "Lost" : "Won" : "Open")
            }).ToListAsync();

            // An empty page, a stage id outside this pipeline and a deleted stage all produce an
            // empty list rather than a stage with empty Data.
            if (deals.Count == 0)
                return [];
            // WeightedPrice is DealValue times the stage's CloseProbability divided by 100, so
            // 2000 at 40 gives 800, and a null probability uses a factor of 1, giving 20.
            // StageStatus reads "Open" for deals not done, "Lost" when a deal is done with
            // LostStatus true, and "Won" otherwise. ActivityOverDue counts open activities due
            // before the current UTC time. IsStageClosed is true when the deal's board is among
            // the pipeline's ClosingStages. AutoMapper then turns the rows into
            // DealTableResponseDto.
            return new List<DealsPerStageDto>
        {
            new DealsPerStageDto
            {
                // All rows come from the one requested board, so the first row's StageName names
                // the stage; the ?? only guards a null board name.
                Stage = new BoardNameDto { Name = deals.Select((GetDealTableResponseDto x) => x.StageName).FirstOrDefault() ?? string.Empty },
                Data = _mapper.Map<List<DealTableResponseDto>>(deals)
            }
        };
        }

        /// <summary>
        /// Returns one page of deals for every non-deleted stage of the pipeline, each stage paged
        /// on its own. It uses the same visibility filter, sort validation and row projection as
        /// PipelineDealsDataAsync.
        /// </summary>
        public async Task<List<DealsPerStageListDto>> PipelineDealsListAsync(Guid pipelineId, int page, int limit,
                   string order, string order_field, string? search, Guid user_id, RoleEnums.VisibilityLevel visibility)
        {
            var roleBasedDealFilter = visibility switch
            {
                RoleEnums.VisibilityLevel.Organization => _context.Deals,
                RoleEnums.VisibilityLevel.Team =>
                    _context.Deals.Where(d =>
                        d.DealTeams.Any(du => du.TeamId == user_id)),
                _ =>
                    _context.Deals.Where(d =>
                        d.DealUsers.Any(du => du.UserId == user_id))
            };

            List<DealsPerStageListDto> DealsperStage = [];
            // Sort validation runs before any query, so an unknown field or direction throws
            // ArgumentException without touching the database.
            var ordering = BuildOrdering(roleBasedDealFilter, order_field, order);

            // Read for its ClosingStages, which set IsStageClosed in every stage's rows; a deleted
            // or absent pipeline throws KeyNotFoundException.
            var pipeline = await _context.Pipelines.Where(x => x.Id == pipelineId && !x.IsDeleted).FirstOrDefaultAsync() ?? throw new KeyNotFoundException(ErrorMessages.NotFound);
            // Each non-deleted board becomes one element holding the board and its own page of
            // deals. Page 2 with limit 10 returns rows 11 to 20 of every stage independently, and
            // a stage with fewer matches returns fewer rows or none. Search here applies no
            // ToLower, so its case rules are the database's, and it also matches tag names. Unlike
            // the single-stage query, deals are not filtered on their contact's IsDeleted.
            var stages = await _context.Boards.Where(x => x.PipelineId == pipelineId && !x.IsDeleted)
            .Select(d => new
            {
                stage = d,
                deals = roleBasedDealFilter.Where(dl => dl.BoardId == d.Id && !dl.IsDeleted && (search == null ||
            dl.Name.Contains(search) ||
            (dl.Contact != null && dl.Contact.Name.Contains(search)) ||
            (dl.Tags != null && dl.Tags.Any(t => t.Tag != null && t.Tag.Name.Contains(search)))))
                    .OrderBy(ordering)
                    .Skip((page - 1) * limit).Take(limit)
                    .Select(dealList => new GetDealTableResponseDto
                    {
                        ExpectedClose = dealList.ExpectedClose,
                        Id = dealList.Id,
                        Name = dealList.Name,
                        DealValue = dealList.DealValue,
                        StageName = dealList.Board.Name,
                        Tags = dealList.Tags.Select(x => x.Tag.Name).ToList(),
                        DealOwner = dealList.DealUsers.Select(dlUsr => new GetDealTableUserResponseDto
                        {
                            Id = dlUsr.User.Id,
                            Name = dlUsr.User.Name,
                            Email = dlUsr.User.Email,
                            ProfilePictureURL = dlUsr.User.ProfilePictureURL
                        }).FirstOrDefault(),
                        DealTeam = dealList.DealTeams.Select(dlTeam => new GetDealTableTeamResponseDto
                        {
                            Id = dlTeam.Team.Id,
                            Name = dlTeam.Team.Name
                        }).FirstOrDefault(),
                        ActivityCount = dealList.Activities.Where(x => x.IsDone == false).Count(),
                        ActivityDate = dealList.Activities.Where(x => x.IsDone == false).Select(x => new DateTime?(x.Date)).FirstOrDefault(),
                        ActivityDone = dealList.Activities.Where(x => x.IsDone == true).Count(),
                        ActivityOverDue = dealList.Activities.Where(x => x.IsDone == false && x.DueDate < DateTime.UtcNow).Count(),
                        DealReason = dealList.DealReason != null ? dealList.DealReason.Reason : string.Empty,
                        ContactName = dealList.ContactDeals == null ? string.Empty : dealList.ContactDeals.Where(ct => ct.IsPrimary == true).Select(ct => ct.Contact.Name).FirstOrDefault(),
                        IsStageClosed = !(!pipeline.ClosingStages.Contains(dealList.BoardId)),
                        CompanyName = dealList.BusinessOrganization == null ? string.Empty : dealList.BusinessOrganization.Name,
                        WeightedPrice = (dealList.DealValue * ((decimal?)dealList.Board.CloseProbability ?? 1m)) / 100m,
                        StageStatus = string.Format("Stage - {0}, Status - {1}", dealList.Board.Name, dealList.IsDone ? dealList.LostStatus != null && dealList.LostStatus == true ? "Lost" : "Won" : "Open")
                    })
            })
            .ToListAsync();

            // Stages keep the order the database returns, since no OrderBy is applied to boards. A
            // stage with no matching deals is still added, with an empty Data list.
            foreach (var stage in stages)
            {
                var filteredDeals = _mapper.Map<List<DealTableResponseDto>>(stage.deals);
                DealsPerStageListDto DealsperStageobj = new()
                {
                    Stage = new BoardNameDto { Name = stage.stage.Name },
                    Data = filteredDeals
                };
                DealsperStage.Add(DealsperStageobj);
            }

            // The result holds one entry per non-deleted board, so a pipeline without boards gives
            // an empty list.
            return DealsperStage ?? [];
        }

        /// <summary>
        /// Lists every non-deleted board of a pipeline the caller can see, with its flags, creation
        /// time and close probability. The access check mirrors PipelineDetailsAsync: the nullable
        /// user_id is matched against TeamId at Team level and against UserId otherwise.
        /// </summary>
        public async Task<List<PipelineStageDto>> PipelineStageAsync(Guid pipelineId, Guid? user_id, RoleEnums.VisibilityLevel visibility)
        {
            var pipelineQuery = _context.Pipelines
                .Where(pu => pu.Id == pipelineId && !pu.IsDeleted);

            if (visibility != RoleEnums.VisibilityLevel.Organization)
            {
                if (visibility == RoleEnums.VisibilityLevel.Team)
                {
                    pipelineQuery = pipelineQuery.Where(pu =>
                        pu.PipelineTeams.Any(x => x.TeamId == user_id));
                }
                else
                {
                    pipelineQuery = pipelineQuery.Where(pu =>
                        pu.PipelineUsers.Any(x => x.UserId == user_id));
                }
            }
            var pipeline = await pipelineQuery.FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // No ordering is applied and Position is not projected, so callers cannot rely on
            // board order from this result.
            var stages = await _context.Boards
                .Where(board => board.PipelineId == pipelineId && !board.IsDeleted)
                .Select(board => new PipelineStageDto
                {
                    Board = new PipelineBoardResponseDto
                    {
                        Id = board.Id,
                        Name = board.Name,
                        IsDefaultStart = board.PipelineId == pipelineId ? board.IsDefaultStart : false,
                        IsDefaultEnd = board.PipelineId == pipelineId ? board.IsDefaultEnd : false,
                        Created = board.CreatedAt,
                        CloseProbability = board.CloseProbability
                    }
                }).ToListAsync();

            return stages;
        }

        /// <summary>
        /// Returns one board entity of a pipeline the caller can see, after the same access check
        /// as PipelineStageAsync.
        /// </summary>
        public async Task<Board> VisiblePipelineStageAsync(Guid pipelineId, Guid stage_id, Guid? user_id, RoleEnums.VisibilityLevel visibility)
        {
            var pipelineQuery = _context.Pipelines
                .Where(p => (p.Id == pipelineId) && !p.IsDeleted);

            if (visibility != RoleEnums.VisibilityLevel.Organization)
            {
                if (visibility == RoleEnums.VisibilityLevel.Team)
                {
                    pipelineQuery = pipelineQuery.Where(pu =>
                        pu.PipelineTeams.Any(x => x.TeamId == user_id));
                }
                else
                {
                    pipelineQuery = pipelineQuery.Where(pu =>
                        pu.PipelineUsers.Any(x => x.UserId == user_id));
                }
            }
            // This lookup acts as the access gate: a pipeline that is deleted, absent or not
            // visible throws KeyNotFoundException before the board is read.
            var pipeline = await pipelineQuery.FirstOrDefaultAsync()
                        ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // The board query filters on pipeline and id only, so a soft-deleted board is still
            // returned. An id from another pipeline throws KeyNotFoundException.
            return await _context.Boards.Where(board => (board.PipelineId == pipelineId && board.Id == stage_id)).FirstOrDefaultAsync() ?? throw new KeyNotFoundException(ErrorMessages.NotFound);
        }

        /// <summary>
        /// Soft-deletes a pipeline; a top-level pipeline takes all of its loaded children with it.
        /// </summary>
        public async Task DeletePipelineAsync(Guid pipelineId)
        {
            var pipeline = await _context.Pipelines
            .Where(p => p.Id == pipelineId && !p.IsDeleted)
            .Include(p => p.Children)
            .FirstOrDefaultAsync()
            ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // The name check is an exact, case-sensitive comparison with "Sales". Such a pipeline
            // is refused with CustomException before anything changes, while a pipeline named
            // "sales" passes.
            if (pipeline.Name == "Sales")
                throw new CustomException(ErrorMessages.SalesPipelineCannotBeDeleted);

            // A child is deleted only while its parent is present and not deleted. Otherwise the
            // parent lookup throws KeyNotFoundException and the child is left as it was.
            if (pipeline.ParentId != null)
            {
                var parentPipeline = await _context.Pipelines
               .Where(p => p.Id == pipeline.ParentId && !p.IsDeleted)
               .Include(p => p.Children)
               .FirstOrDefaultAsync()
               ?? throw new KeyNotFoundException(ErrorMessages.NotFound);
                pipeline.IsDeleted = true;
            }
            // Every child loaded through Include is flagged, including ones already deleted.
            // SaveChangesAsync inside the loop writes the changes tracked so far, the parent flag
            // among them, once per child. A pipeline without children is written by the final call
            // below.
            if (pipeline.ParentId == null)
            {
                pipeline.IsDeleted = true;
                foreach (var childPipeline in pipeline.Children)
                {
                    childPipeline.IsDeleted = true;
                    await _context.SaveChangesAsync();

                }
            }
            // Final save; for a child pipeline this is the only write.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Renames a pipeline and, for a top-level one, passes its color switch down to the
        /// children.
        /// </summary>
        public async Task UpdatePipelineAsync(Guid pipelineId, UpdatePipelineDto updatePipelineDto)
        {

            var pipeline = await _context.Pipelines
                .Where(p => p.Id == pipelineId && !p.IsDeleted)
                .Include(p => p.Children)
                .FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // The pipeline named "Sales" may only be saved under that same name, and any other new
            // name throws CustomException. Other pipelines can take any name, "Sales" included.
            if (pipeline.Name == "Sales" && !(updatePipelineDto.Name == "Sales"))
                throw new CustomException(ErrorMessages.UpdatePipelineRequestDto);

            if (pipeline.ParentId != null)
            {
                pipeline.Name = updatePipelineDto.Name;
            }
            // Only the parent's name changes here; children keep their own names.
            if (pipeline.ParentId == null)
            {
                pipeline.Name = updatePipelineDto.Name;
                Guid parentId = pipeline.Id;
                foreach (var child in pipeline.Children)
                {
                    // HasColor true with HasUpdateColor true sets each child's HasColor to true,
                    // HasColor false clears it on every child, and HasColor true with
                    // HasUpdateColor false leaves the children as they are. The parent's own
                    // HasColor is not changed by this method.
                    if (updatePipelineDto.HasColor && updatePipelineDto.HasUpdateColor)
                    {
                        child.HasColor = updatePipelineDto.HasColor;
                    }
                    else if (updatePipelineDto.HasColor == false)
                    {
                        child.HasColor = false;
                    }
                    // Children come from the parent's Children navigation, so this assignment
                    // keeps each one under the same parent.
                    child.ParentId = parentId;
                }
            }
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Creates a copy of a pipeline with its boards and their non-deleted products. Deals, user
        /// and team links, and child pipelines are not copied.
        /// </summary>
        public async Task ClonePipelineAsync(Guid pipelineId, Guid userId)
        {
            // Boards are included without a deletion filter, so soft-deleted boards are copied too
            // and keep IsDeleted true in the clone.
            var pipeline = await _context.Pipelines
                .Where(p => p.Id == pipelineId && !p.IsDeleted)
                .Include(p => p.Boards)!.ThenInclude(b => b.Products)
                .FirstOrDefaultAsync()
                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // The clone keeps ParentId, so cloning a child puts the copy under the same parent,
            // and " - CLONE" is appended to the name, so "Leads" becomes "Leads - CLONE".
            // IsDeleted is copied from a pipeline already filtered to non-deleted, so it is false.
            // A null Boards on the source gives the clone a null Boards.
            var clonedPipeline = new Pipeline
            {
                Name = pipeline.Name + " - CLONE",
                Description = pipeline.Description,
                Private = pipeline.Private,
                OnlyMeCanMove = pipeline.OnlyMeCanMove,
                IsDeleted = pipeline.IsDeleted,
                ParentId = pipeline.ParentId,
                Boards = pipeline.Boards?.Select(b => new Board
                {
                    Name = b.Name,
                    Position = b.Position,
                    Color = b.Color,
                    Icon = b.Icon,
                    CloseProbability = b.CloseProbability,
                    IsDefaultStart = b.IsDefaultStart,
                    IsDefaultEnd = b.IsDefaultEnd,
                    IsDeleted = b.IsDeleted,
                    IsClosure = b.IsClosure,
                    Products = b.Products.Where(p => !p.IsDeleted).Select(x => new Product
                    {
                        Date = x.Date,
                        Quantity = x.Quantity,
                        Rate = x.Rate,
                        TaxRate = x.TaxRate,
                        TaxAmount = x.TaxAmount,
                        Amount = x.Amount,
                        AdjustmentDetails = x.AdjustmentDetails,
                        WarehouseId = x.WarehouseId,
                        Description = x.Description,
                        AmountSummary = x.AmountSummary,
                        Unit = x.Unit,
                        HasMac = x.HasMac,
                        AccountNumber = x.AccountNumber,
                        ProductId = x.ProductId,
                        IsDeleted = x.IsDeleted
                    }).ToList()
                }).ToList(),
                UserPipelineSettings =
                [
                    new UserPipelineSettings
                    {
                        // Only the cloning user gets a settings row, so the clone shows as pinned
                        // for that user alone.
                        UserId = userId,
                        IsPin = true
                    }
                ],
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            };
            // One save inserts the pipeline, its boards, their products and the settings row
            // together.
            await _context.Pipelines.AddAsync(clonedPipeline);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Deletes one board (stage) and decides what happens to its deals, automation rules and
        /// closing-stage links. A top-level pipeline repeats the work once per child and once for
        /// itself.
        /// </summary>
        public async Task DeletePipelineBoardAsync(DeletePiplineBoardDto dto)
        {
            var pipeline = await _context.Pipelines.Include(p => p.Children)
                .FirstOrDefaultAsync(p => p.Id == dto.PipelineId && !p.IsDeleted) ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // Child pipeline: everything is resolved within dto.PipelineId and written by a single
            // save.
            if (pipeline.ParentId != null)
            {
                // May be null when the pipeline has no non-deleted lost board; it is dereferenced
                // only when deals are moved there.
                var lostBoard = await _context.Boards
                    .FirstOrDefaultAsync(b => b.PipelineId == dto.PipelineId && b.Name == ConstantValues.LostBoardName && !b.IsDeleted);

                // The board must belong to this pipeline and not yet be deleted. Its
                // AutomationRules and ClosingStagePipelines are included so they can be closed out
                // below.
                var getBoard = await _context.Boards
                    .Where(b => b.Id == dto.Id && b.PipelineId == dto.PipelineId && !b.IsDeleted)
                    .Include(x => x.ClosingStagePipelines)
                    .Include(x => x.AutomationRules)
                    .FirstOrDefaultAsync() ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                // In a private pipeline, only deals that have dto.UserId among their users are
                // affected; in a non-private pipeline, every non-deleted deal on the board is.
                var deals = await _context.Deals.Where(DealList => DealList.BoardId == dto.Id && !DealList.IsDeleted && (pipeline.Private == false || DealList.DealUsers.Any(y => y.UserId == dto.UserId))).ToListAsync();

                // Deleting the lost board itself removes its deals for good, together with their
                // activities, contact links, tags, and team and user links. Any other board keeps
                // its deals as rows: with IsRemoveToLost true they move to the lost board,
                // otherwise their BoardId stays on the deleted board. In both cases IsActive
                // becomes false.
                if (dto.Id == dto.LostBoardId)
                {
                    foreach (var deal in deals)
                    {
                        _context.Activities.RemoveRange(_context.Activities.Where(d => d.DealId == deal.Id));
                        _context.ContactDeals.RemoveRange(_context.ContactDeals.Where(d => d.DealId == deal.Id));
                        _context.DealTags.RemoveRange(_context.DealTags.Where(d => d.DealId == deal.Id));
                        _context.DealTeams.RemoveRange(_context.DealTeams.Where(d => d.DealId == deal.Id));
                        _context.DealUsers.RemoveRange(_context.DealUsers.Where(d => d.DealId == deal.Id));
                    }
                    _context.Deals.RemoveRange(deals);
                }
                else
                {
                    foreach (var deal in deals)
                    {
                        // With IsRemoveToLost true and no lost board found, lostBoard is null and
                        // this throws NullReferenceException before anything is saved.
                        deal.BoardId = dto.IsRemoveToLost == true ? lostBoard!.Id : dto.Id;
                        deal.IsActive = false;
                    }
                }

                // Soft delete: the board row stays, with IsDeleted set to true.
                getBoard.IsDeleted = true;

                // Each active automation rule of the board is soft-deleted, while its conditions,
                // edit records and actions are removed outright. Rules that were already deleted
                // are left alone.
                foreach (var automationRule in getBoard.AutomationRules.Where(ar => !ar.IsDeleted))
                {
                    automationRule.IsDeleted = true;
                    _context.AutomationRules.Update(automationRule);
                    _context.AutomationRuleConditions.RemoveRange(_context.AutomationRuleConditions.Where(c => c.AutomationRuleId == automationRule.Id));
                    _context.AutomationRuleEditRecords.RemoveRange(_context.AutomationRuleEditRecords.Where(c => c.AutomationRuleId == automationRule.Id));
                    _context.AutomationRuleActions.RemoveRange(_context.AutomationRuleActions.Where(c => c.AutomationRuleId == automationRule.Id));
                }

                // Closing-stage links follow the same pattern: each link is flagged deleted and
                // its team and user rows are removed.
                foreach (var closingStagePipeline in getBoard.ClosingStagePipelines.Where(csp => !csp.IsDeleted))
                {
                    closingStagePipeline.IsDeleted = true;
                    _context.ClosingStagePipelines.Update(closingStagePipeline);
                    _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                    _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                }
                // The flags set just above are not saved yet, so the database still reports these
                // links as not deleted and this query returns them again as the same tracked
                // instances. RemoveRange then marks them for removal, so on save they are deleted
                // outright.
                var closedStage = await _context.ClosingStagePipelines.Where(cp => cp.BoardId == dto.Id && !cp.IsDeleted).ToListAsync();
                foreach (var stageId in closedStage)
                {
                    stageId.IsDeleted = true;
                }
                _context.ClosingStagePipelines.RemoveRange(closedStage);
                _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(cp => cp.ClosingStagePipelineId == dto.Id && !cp.IsDeleted));
                _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(cp => cp.ClosingStagePipelineId == dto.Id && !cp.IsDeleted));


                // One save commits the deal changes, the board flag, and the rule and link cleanup
                // together.
                await _context.SaveChangesAsync();

            }
            // Top-level pipeline: the same removal runs for each child id and finally for the
            // pipeline's own id, with a single save after the loop.
            if (pipeline.ParentId == null)
            {
                var pipelineIds = pipeline.Children.Select(p => p.Id);
                // Children come first and the top-level id is appended last. This order matters
                // below, because later passes overwrite deal moves made by earlier ones.
                pipelineIds = pipelineIds.Concat([dto.PipelineId]);


                foreach (var id in pipelineIds)
                {
                    // Closes the gap the board leaves in each pipeline: boards after dto.Position
                    // move up one. With positions 1 to 5 and dto.Position 3, the boards at 4 and 5
                    // become 3 and 4, and the board at dto.Position itself is not shifted.
                    var load = await _context.Boards.Where(x => x.PipelineId == id && !x.IsDeleted).Where(x => x.Position > dto.Position).ToListAsync();
                    foreach (var pos in load)
                    {
                        pos.Position--;
                    }
                    // Each pass looks up the lost board of the pipeline being processed, so
                    // children use their own lost boards.
                    var lostBoardParent = await _context.Boards
                    .FirstOrDefaultAsync(b => b.PipelineId == id && b.Name == ConstantValues.LostBoardName && !b.IsDeleted);

                    // The board is looked up under dto.PipelineId on every pass, so each pass
                    // works on the top-level pipeline's board. Because nothing is saved yet, the
                    // database still shows it as not deleted, and later passes find it again.
                    var getBparent = await _context.Boards
                    .Where(b => b.Id == dto.Id && b.PipelineId == dto.PipelineId && !b.IsDeleted)
                    .Include(x => x.ClosingStagePipelines)
                    .Include(x => x.AutomationRules)
                    .FirstOrDefaultAsync() ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                    // A deal qualifies when the top-level pipeline is not private, when the
                    // pipeline holding the deal's board has OnlyMeCanMove false, or when
                    // dto.UserId is one of the deal's users.
                    var dealz = await _context.Deals.Where(DealList => DealList.BoardId == dto.Id && !DealList.IsDeleted && (pipeline.Private == false || DealList.Board.Pipeline.OnlyMeCanMove == false || DealList.DealUsers.Any(y => y.UserId == dto.UserId))).ToListAsync();
                    // Deals are re-read from the database on each pass, so each pass acts on the
                    // same deals. With IsRemoveToLost true, the last pass, which is the top-level
                    // pipeline's own, decides which lost board they end up on.
                    if (dto.Id == dto.LostBoardId)
                    {
                        foreach (var deal in dealz)
                        {
                            _context.Activities.RemoveRange(_context.Activities.Where(d => d.DealId == deal.Id));
                            _context.ContactDeals.RemoveRange(_context.ContactDeals.Where(d => d.DealId == deal.Id));
                            _context.DealTags.RemoveRange(_context.DealTags.Where(d => d.DealId == deal.Id));
                            _context.DealTeams.RemoveRange(_context.DealTeams.Where(d => d.DealId == deal.Id));
                            _context.DealUsers.RemoveRange(_context.DealUsers.Where(d => d.DealId == deal.Id));
                        }
                        _context.Deals.RemoveRange(dealz);
                    }
                    else
                    {
                        foreach (var deal in dealz)
                        {
                            deal.BoardId = dto.IsRemoveToLost == true ? lostBoardParent!.Id : dto.Id;
                            deal.IsActive = false;
                        }
                    }

                    getBparent.IsDeleted = true;

                    foreach (var automationRule in getBparent.AutomationRules.Where(ar => !ar.IsDeleted))
                    {
                        automationRule.IsDeleted = true;
                        _context.AutomationRules.Update(automationRule);
                        _context.AutomationRuleConditions.RemoveRange(_context.AutomationRuleConditions.Where(c => c.AutomationRuleId == automationRule.Id));
                        _context.AutomationRuleEditRecords.RemoveRange(_context.AutomationRuleEditRecords.Where(c => c.AutomationRuleId == automationRule.Id));
                        _context.AutomationRuleActions.RemoveRange(_context.AutomationRuleActions.Where(c => c.AutomationRuleId == automationRule.Id));
                    }

                    foreach (var closingStagePipeline in getBparent.ClosingStagePipelines.Where(csp => !csp.IsDeleted))
                    {
                        closingStagePipeline.IsDeleted = true;
                        _context.ClosingStagePipelines.Update(closingStagePipeline);
                        _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                        _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                    }

                    var closedStage = await _context.ClosingStagePipelines.Where(cp => cp.BoardId == dto.Id && !cp.IsDeleted).ToListAsync();
                    foreach (var stageId in closedStage)
                    {
                        stageId.IsDeleted = true;
                    }
                    _context.ClosingStagePipelines.RemoveRange(closedStage);
                    _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(cp => cp.ClosingStagePipelineId == dto.Id && !cp.IsDeleted));
                    _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(cp => cp.ClosingStagePipelineId == dto.Id && !cp.IsDeleted));
                }
                // A single save commits the position shifts and the changes from every pass.
                await _context.SaveChangesAsync();
            }
        }

        /// <summary>
        /// Applies a board layout to a pipeline. It first retires the boards in RemoveIds and
        /// handles their deals and rules, then updates listed boards that were loaded and inserts
        /// the rest of Boards as new ones. For a top-level pipeline the whole sequence runs for
        /// every child and then for the pipeline itself.
        /// </summary>
        public async Task CreatePipelineBoardAsync(PipeLineBoardDto pipelineBoardDto, Guid pipelineId)
        {
            var pipeline = await _context.Pipelines
            .Where(p => p.Id == pipelineId && !p.IsDeleted)
            .Include(p => p.Children)
            .Include(p => p.UserPipelineSettings)
            .Include(p => p.Boards)
            .FirstOrDefaultAsync()
            ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            if (pipeline.ParentId != null)
            {
                // Loads the boards to retire: ids in RemoveIds that are not already deleted and
                // that have an active closing-stage link to this pipeline. A board without such a
                // link is not loaded, so it is neither retired nor counted as existing below.
                // Filtered includes bring in only this pipeline's links, users, teams and rules.
                var boards = await _context.Boards
                .Where(b => (pipelineBoardDto.RemoveIds ?? new()).Contains(b.Id) && 
                  (!(pipelineBoardDto.RemoveIds!.Any(x=>x == b.Id) && b.IsDeleted == true)) &&
                b.ClosingStagePipelines.Any(cp => !cp.IsDeleted && cp.Pipeline.Id == pipelineId))
                .Include(b => b.ClosingStagePipelines.Where(cp => !cp.IsDeleted && cp.Pipeline.Id == pipelineId))
                .Include(x => x.ClosingStagePipelines.Where(cp => !cp.IsDeleted && cp.Pipeline.Id == pipelineId))
                .Include(b => b.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageUsers.Where(csu => !csu.IsDeleted && csu.ClosingStagePipeline.Pipeline.Id == pipelineId))
                .Include(x => x.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageUsers.Where(csu => !csu.IsDeleted && csu.ClosingStagePipeline.Pipeline.Id == pipelineId))
                .Include(b => b.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageTeams.Where(cst => !cst.IsDeleted && cst.ClosingStagePipeline.Pipeline.Id == pipelineId))
                .Include(x => x.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageTeams.Where(cst => !cst.IsDeleted && cst.ClosingStagePipeline.Pipeline.Id == pipelineId))
                .Include(b => b.AutomationRules.Where(ar => !ar.IsDeleted && ar.Pipeline.Id == pipelineId))
                .Include(b => b.AutomationRules).ThenInclude(ar => ar.AutomationRuleConditions.Where(arc => !arc.IsDeleted && arc.Automation.Pipeline.Id == pipelineId))
                .Include(b => b.AutomationRules).ThenInclude(ar => ar.AutomationRuleActions.Where(arc => !arc.IsDeleted && arc.Automation.Pipeline.Id == pipelineId))
                .Include(b => b.AutomationRules).ThenInclude(ar => ar.AutomationRuleEditRecords.Where(arc => !arc.IsDeleted  && arc.AutomationRule.Pipeline.Id == pipelineId))
                .Include(c => c.AutomationRules).ThenInclude(ar => ar.AutomationRuleConditions).ThenInclude(x=>x.ActionCondition)
                .ToListAsync();
                // Removal runs only when RemoveIds has at least one id; a null or empty list goes
                // straight to the Boards step.
                if (pipelineBoardDto.RemoveIds?.Count > 0)
                {
                    var lostBoard = await _context.Boards
                        .FirstOrDefaultAsync(b => b.PipelineId == pipelineId && b.Name == ConstantValues.LostBoardName && !b.IsDeleted);

                    boards = boards.Where(board => pipelineBoardDto.RemoveIds == null || pipelineBoardDto.RemoveIds.Contains(board.Id)).ToList();
                    foreach (var Removeboard in boards)
                    {
                        // With IsRemoveToLost true, the board's deals move to the lost board and
                        // become inactive; in a private pipeline this is limited to deals that
                        // list pipelineBoardDto.UserId as a user. Otherwise every non-deleted deal
                        // loses its activities, contact links, tags, and team and user links
                        // outright, and the deal itself is only soft-deleted, unlike the
                        // lost-board case of DeletePipelineBoardAsync, which removes deal rows.
                        if (pipelineBoardDto.IsRemoveToLost == true)
                        {
                            Removeboard.Deals.Where(DealList => DealList.BoardId == Removeboard.Id && !DealList.IsDeleted && (pipeline.Private == false || DealList.DealUsers.Any(y => y.UserId == pipelineBoardDto.UserId))).ToList().ForEach(deal =>
                            {
                                deal.BoardId = lostBoard!.Id;
                                deal.IsActive = false;
                            });
                        }
                        else
                        {
                            var deals = Removeboard.Deals.Where(DealList => DealList.BoardId == Removeboard.Id && !DealList.IsDeleted).ToList();
                            foreach (var deal in deals)
                            {
                                _context.Activities.RemoveRange(_context.Activities.Where(d => d.DealId == deal.Id));
                                _context.ContactDeals.RemoveRange(_context.ContactDeals.Where(d => d.DealId == deal.Id));
                                _context.DealTags.RemoveRange(_context.DealTags.Where(d => d.DealId == deal.Id));
                                _context.DealTeams.RemoveRange(_context.DealTeams.Where(d => d.DealId == deal.Id));
                                _context.DealUsers.RemoveRange(_context.DealUsers.Where(d => d.DealId == deal.Id));
                                deal.IsDeleted = true;
                            }
                        }
                        // From here the board, its rules and its closing-stage links are retired
                        // as in DeletePipelineBoardAsync, with the link lookups keyed by
                        // Removeboard.Id.
                        Removeboard.IsDeleted = true;

                        foreach (var automationRule in Removeboard.AutomationRules.Where(ar => !ar.IsDeleted))
                        {
                            automationRule.IsDeleted = true;
                            _context.AutomationRules.Update(automationRule);
                            _context.AutomationRuleConditions.RemoveRange(_context.AutomationRuleConditions.Where(c => c.AutomationRuleId == automationRule.Id));
                            _context.AutomationRuleEditRecords.RemoveRange(_context.AutomationRuleEditRecords.Where(c => c.AutomationRuleId == automationRule.Id));
                            _context.AutomationRuleActions.RemoveRange(_context.AutomationRuleActions.Where(c => c.AutomationRuleId == automationRule.Id));
                        }

                        foreach (var closingStagePipeline in Removeboard.ClosingStagePipelines.Where(csp => !csp.IsDeleted))
                        {
                            closingStagePipeline.IsDeleted = true;
                            _context.ClosingStagePipelines.Update(closingStagePipeline);
                            _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                            _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                        }

                        var closedStage = await _context.ClosingStagePipelines.Where(cp => cp.BoardId == Removeboard.Id && !cp.IsDeleted).ToListAsync();
                        foreach (var stageId in closedStage)
                        {
                            stageId.IsDeleted = true;
                        }
                        _context.ClosingStagePipelines.RemoveRange(closedStage);
                        _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(cp => cp.ClosingStagePipelineId == Removeboard.Id && !cp.IsDeleted));
                        _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(cp => cp.ClosingStagePipelineId == Removeboard.Id && !cp.IsDeleted));
                    }
                    // Removals are saved before the Boards step, so a board listed in both
                    // RemoveIds and Boards is first retired and then updated with the values from
                    // Boards.
                    await _context.SaveChangesAsync();
                }
                if (pipelineBoardDto.Boards != null)
                {
                    // The id of the organization-wide team in this pipeline's organization, or
                    // Guid.Empty when none is found. New closure boards link to it.
                    var teamId = await _context.Teams.Where(t => t.OrganizationId == pipeline.OrganizationId && t.Name == ConstantValues.OrganizationTeamName).Select(t => t.Id).FirstOrDefaultAsync();
                    // These are the ids of the boards loaded above, all of which came from
                    // RemoveIds. A Boards entry counts as existing only when its Id is among them;
                    // every other entry is inserted as a new board with that Id.
                    var boardIds = boards.Select(b => b.Id).ToList();

                    var existingBoards = pipelineBoardDto.Boards
                        .Where(boardDto => boardIds.Contains(boardDto.Id))
                        .Select(boardDto =>
                        {
                            // Updates the tracked board in place. IsDeleted comes from the payload
                            // with null treated as false, so a board retired above and listed here
                            // with IsDeleted unset is saved as not deleted again, while its deals
                            // stay where the removal step put them.
                            var board = boards.First(b => b.Id == boardDto.Id);
                            board.Position = boardDto.Position;
                            board.IsClosure = boardDto.IsClosure ?? false;
                            board.IsDefaultStart = boardDto.IsDefaultStart;
                            board.IsDefaultEnd = boardDto.IsDefaultEnd;
                            board.IsDeleted = boardDto.IsDeleted ?? false;
                            board.Color = boardDto.Color;
                            board.Icon = boardDto.Icon;
                            board.Name = boardDto.Name;
                            board.CloseProbability = boardDto.CloseProbability;
                            return board;
                        }).ToList();

                    // New boards join this pipeline. A closure board (IsClosure true) gets one
                    // closing-stage link to this pipeline, with one team row for the organization
                    // team found above and one user row for pipelineBoardDto.UserId; other boards
                    // get no links.
                    var newBoards = pipelineBoardDto.Boards
                        .Where(boardDto => !boardIds.Contains(boardDto.Id))
                        .Select(boardDto => new Board
                        {
                            Id = boardDto.Id,
                            Position = boardDto.Position,
                            IsClosure = boardDto.IsClosure ?? false,
                            IsDefaultStart = boardDto.IsDefaultStart,
                            IsDefaultEnd = boardDto.IsDefaultEnd,
                            CloseProbability = boardDto.CloseProbability,
                            IsDeleted = boardDto.IsDeleted ?? false,
                            Name = boardDto.Name,
                            Color = boardDto.Color,
                            Icon = boardDto.Icon,
                            PipelineId = pipelineId,
                            ClosingStagePipelines = boardDto.IsClosure == true ? new List<ClosingStagePipeline>
                            {
                                new ClosingStagePipeline
                                {
                                    Pipeline = pipeline,
                                    ClosingStageTeams = new List<ClosingStageTeam>
                                    {
                                        new()
                                        {
                                            TeamId = (Guid)(teamId != Guid.Empty ? teamId : Guid.Empty)
                                        }
                                    },
                                    ClosingStageUsers = new List<ClosingStageUser>
                                    {
                                        new()
                                        {
                                            UserId = pipelineBoardDto.UserId
                                        }
                                    }
                                }
                            } : new List<ClosingStagePipeline>()
                        }).ToList();

                    boards = existingBoards.Concat(newBoards).ToList();
                    // Only the new boards need AddRange; the updated ones are already tracked, so
                    // the same save writes both.
                    _context.Boards.AddRange(newBoards);
                    await _context.SaveChangesAsync();
                }
            }
            // Top-level branch: the remove-and-upsert sequence runs once per child id and then for
            // the pipeline's own id, and each pass saves its own changes.
            if (pipeline.ParentId == null)
            {
                var pipelineIds = pipeline.Children.Select(p => p.Id);
                pipelineIds = pipelineIds.Concat([pipelineId]);
                foreach (var id in pipelineIds)
                {
                    // Uses the same board selection as the child branch, keyed to the pipeline of
                    // the current pass: ids in RemoveIds that are not deleted and have an active
                    // closing-stage link to that pipeline.
                    var boards = await _context.Boards
                    .Where(b => (pipelineBoardDto.RemoveIds ?? new()).Contains(b.Id) &&
                       (!(pipelineBoardDto.RemoveIds!.Any(a=>a == b.Id)) || b.IsDeleted == false) &&
                    b.ClosingStagePipelines.Any(cp => !cp.IsDeleted && cp.Pipeline.Id == id))
                    .Include(b => b.ClosingStagePipelines.Where(cp => !cp.IsDeleted && cp.Pipeline.Id == id))
                    .Include(x => x.ClosingStagePipelines.Where(cp => !cp.IsDeleted && cp.Pipeline.Id == id))
                    .Include(b => b.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageUsers.Where(csu => !csu.IsDeleted && csu.ClosingStagePipeline.Pipeline.Id == id))
                    .Include(x => x.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageUsers.Where(csu => !csu.IsDeleted && csu.ClosingStagePipeline.Pipeline.Id == id))
                    .Include(b => b.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageTeams.Where(cst => !cst.IsDeleted && cst.ClosingStagePipeline.Pipeline.Id == id))
                    .Include(x => x.ClosingStagePipelines).ThenInclude(cp => cp.ClosingStageTeams.Where(cst => !cst.IsDeleted && cst.ClosingStagePipeline.Pipeline.Id == id))
                    .Include(b => b.AutomationRules.Where(ar => !ar.IsDeleted && ar.Pipeline.Id == id))
                    .Include(b => b.AutomationRules).ThenInclude(ar => ar.AutomationRuleConditions.Where(arc => !arc.IsDeleted && arc.Automation.Pipeline.Id == id))
                    .Include(b => b.AutomationRules).ThenInclude(ar => ar.AutomationRuleActions.Where(arc => !arc.IsDeleted && arc.Automation.Pipeline.Id == id))
                    .Include(c => c.AutomationRules).ThenInclude(ar => ar.AutomationRuleEditRecords.Where(arc => !arc.IsDeleted  && arc.AutomationRule.Pipeline.Id == id))
                    .Include(c => c.AutomationRules).ThenInclude(ar => ar.AutomationRuleConditions).ThenInclude(x=>x.ActionCondition)
                   .ToListAsync();
                    // Removal in each pass mirrors the child branch and uses the lost board of the
                    // pipeline being processed. The privacy filter reads the top-level pipeline's
                    // Private flag.
                    if (pipelineBoardDto.RemoveIds?.Count > 0)
                    {
                        var lostBoard = await _context.Boards
                            .FirstOrDefaultAsync(b => b.PipelineId == id && b.Name == ConstantValues.LostBoardName && !b.IsDeleted);

                        boards = boards.Where(board => pipelineBoardDto.RemoveIds == null || pipelineBoardDto.RemoveIds.Contains(board.Id)).ToList();
                        foreach (var Removeboard in boards)
                        {
                            if (pipelineBoardDto.IsRemoveToLost == true)
                            {
                                Removeboard.Deals.Where(DealList => DealList.BoardId == Removeboard.Id && !DealList.IsDeleted && (pipeline.Private == false || DealList.DealUsers.Any(y => y.UserId == pipelineBoardDto.UserId))).ToList().ForEach(deal =>
                                {
                                    deal.BoardId = lostBoard!.Id;
                                    deal.IsActive = false;
                                });
                            }
                            else
                            {
                                var deals = Removeboard.Deals.Where(DealList => DealList.BoardId == Removeboard.Id && !DealList.IsDeleted).ToList();
                                foreach (var deal in deals)
                                {
                                    _context.Activities.RemoveRange(_context.Activities.Where(d => d.DealId == deal.Id));
                                    _context.ContactDeals.RemoveRange(_context.ContactDeals.Where(d => d.DealId == deal.Id));
                                    _context.DealTags.RemoveRange(_context.DealTags.Where(d => d.DealId == deal.Id));
                                    _context.DealTeams.RemoveRange(_context.DealTeams.Where(d => d.DealId == deal.Id));
                                    _context.DealUsers.RemoveRange(_context.DealUsers.Where(d => d.DealId == deal.Id));
                                    deal.IsDeleted = true;
                                }
                            }
                            Removeboard.IsDeleted = true;

                            foreach (var automationRule in Removeboard.AutomationRules.Where(ar => !ar.IsDeleted))
                            {
                                automationRule.IsDeleted = true;
                                _context.AutomationRules.Update(automationRule);
                                _context.AutomationRuleConditions.RemoveRange(_context.AutomationRuleConditions.Where(c => c.AutomationRuleId == automationRule.Id));
                                _context.AutomationRuleEditRecords.RemoveRange(_context.AutomationRuleEditRecords.Where(c => c.AutomationRuleId == automationRule.Id));
                                _context.AutomationRuleActions.RemoveRange(_context.AutomationRuleActions.Where(c => c.AutomationRuleId == automationRule.Id));
                            }

                            foreach (var closingStagePipeline in Removeboard.ClosingStagePipelines.Where(csp => !csp.IsDeleted))
                            {
                                closingStagePipeline.IsDeleted = true;
                                _context.ClosingStagePipelines.Update(closingStagePipeline);
                                _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                                _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(c => c.ClosingStagePipelineId == closingStagePipeline.Id));
                            }

                            var closedStage = await _context.ClosingStagePipelines.Where(cp => cp.BoardId == Removeboard.Id && !cp.IsDeleted).ToListAsync();
                            foreach (var stageId in closedStage)
                            {
                                stageId.IsDeleted = true;
                            }
                            _context.ClosingStagePipelines.RemoveRange(closedStage);
                            _context.ClosingStageUsers.RemoveRange(_context.ClosingStageUsers.Where(cp => cp.ClosingStagePipelineId == Removeboard.Id && !cp.IsDeleted));
                            _context.ClosingStageTeams.RemoveRange(_context.ClosingStageTeams.Where(cp => cp.ClosingStagePipelineId == Removeboard.Id && !cp.IsDeleted));
                        }
                        // Each pass saves its removals before building the board updates for the
                        // same pipeline.
                        await _context.SaveChangesAsync();
                    }
                    if (pipelineBoardDto.Boards != null)
                    {
                        // Existing boards are those retired in this pass. The Boards entries not
                        // loaded for this pipeline are created as new boards in it, so each pass
                        // produces its own new boards.
                        var boardIds = boards.Select(b => b.Id).ToList();

                        var existingBoards = pipelineBoardDto.Boards
                            .Where(boardDto => boardIds.Contains(boardDto.Id))
                            .Select(boardDto =>
                            {
                                var board = boards.First(b => b.Id == boardDto.Id);
                                board.Position = boardDto.Position;
                                board.IsClosure = boardDto.IsClosure ?? false;
                                board.IsDefaultStart = boardDto.IsDefaultStart;
                                board.IsDefaultEnd = boardDto.IsDefaultEnd;
                                board.IsDeleted = boardDto.IsDeleted ?? false;
                                board.Color = boardDto.Color;
                                board.Icon = boardDto.Icon;
                                board.Name = boardDto.Name;
                                board.CloseProbability = boardDto.CloseProbability;
                                return board;
                            }).ToList();
                        // The organization team of the top-level pipeline's organization, or
                        // Guid.Empty if none is found.
                        var teamId = await _context.Teams.Where(t => t.OrganizationId == pipeline.OrganizationId && t.Name == ConstantValues.OrganizationTeamName).Select(t => t.Id).FirstOrDefaultAsync();
                        var newBoards = pipelineBoardDto.Boards
                            .Where(boardDto => !boardIds.Contains(boardDto.Id))
                            .Select(boardDto => new Board
                            {
                                Id = boardDto.Id,
                                Position = boardDto.Position,
                                IsClosure = boardDto.IsClosure ?? false,
                                IsDefaultStart = boardDto.IsDefaultStart,
                                IsDefaultEnd = boardDto.IsDefaultEnd,
                                CloseProbability = boardDto.CloseProbability,
                                IsDeleted = boardDto.IsDeleted ?? false,
                                Name = boardDto.Name,
                                Color = boardDto.Color,
                                Icon = boardDto.Icon,
                                PipelineId = id,
                                ClosingStagePipelines = boardDto.IsClosure == true ? new List<ClosingStagePipeline>
                                {
                                    new ClosingStagePipeline
                                    {
                                        // The closing-stage link of a new closure board points at
                                        // the top-level pipeline object on every pass, even when
                                        // the board itself is created under a child's id.
                                        Pipeline = pipeline,
                                        ClosingStageTeams = new List<ClosingStageTeam>
                                        {
                                            new ()
                                            {
                                                TeamId = (Guid)(teamId != Guid.Empty ? teamId : Guid.Empty),
                                            }
                                        },
                                        ClosingStageUsers = new List<ClosingStageUser>
                                        {
                                            new()
                                            {
                                                UserId = pipelineBoardDto.UserId,
                                            }
                                        }
                                    }
                                } : new List<ClosingStagePipeline>()
                            }).ToList();

                        boards = existingBoards.Concat(newBoards).ToList();
                        // New boards are added, and each pass's updates and inserts are saved
                        // before the next pipeline is processed.
                        _context.Boards.AddRange(newBoards);
                        await _context.SaveChangesAsync();
                    }
                }
            }

        }

        /// <summary>
        /// Sets the Private flag and installs the creator as pipeline owner; a top-level pipeline
        /// applies both to each loaded child as well.
        /// </summary>
        public async Task MakePipelineAsPrivate(Guid pipelineId, PipelineUpdatePrivateDto pipelineUpdatePrivateDto)
        {
            var pipeline = await _context.Pipelines.Where(p => p.Id == pipelineId && !p.IsDeleted)
                    .Include(p => p.Children)
                    .FirstOrDefaultAsync()
                    ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            if (pipeline.ParentId != null)
            {

                pipeline.Private = pipelineUpdatePrivateDto.Private;
                // Assigns a new one-element PipelineUsers collection holding only the creator,
                // flagged as owner. This happens whether Private is being turned on or off.
                pipeline.PipelineUsers =
                [
                    new PipelineUser
                    {
                        IsPipelineOwner = true,
                        UserId = pipelineUpdatePrivateDto.CreatorId
                    }
                ];
            }

            if (pipeline.ParentId == null)
            {
                pipeline.Private = pipelineUpdatePrivateDto.Private;
                pipeline.PipelineUsers =
                [
                    new PipelineUser
                    {
                        IsPipelineOwner = true,
                        UserId = pipelineUpdatePrivateDto.CreatorId
                    }
                ];

                // Each child gets the same Private value and its own owner row for the creator.
                foreach (var child in pipeline.Children)
                {
                    child.Private = pipelineUpdatePrivateDto.Private;
                    child.PipelineUsers =
                    [
                    new PipelineUser
                    {
                        IsPipelineOwner = true,
                        UserId = pipelineUpdatePrivateDto.CreatorId,
                    }
                    ];
                }
            }
            // One save writes the flags and the new owner rows.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Records whether the calling user has pinned a pipeline, creating that user's settings
        /// row on first use; no visibility check is made.
        /// </summary>
        public async Task PinPipeLineAsync(pinDto pinDto, Guid authUserId)
        {
            var pipeline = await _context.Pipelines
            .Where(pu => pu.Id == pinDto.PipelineId && !pu.IsDeleted)
            .Include(x => x.UserPipelineSettings)
            .FirstOrDefaultAsync()
            ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            // The Include above makes this lookup run in memory over the pipeline's loaded
            // settings, and only the first matching row is used.
            var pipelineSetting = pipeline.UserPipelineSettings.Where(p => p.UserId == authUserId
            && p.PipelineId == pinDto.PipelineId).FirstOrDefault();

            // When there is no row yet, a new one is added with just the pin flag, so its other
            // settings, such as Index, take their defaults. For a top-level pipeline,
            // ListPipelineAsync reads Index from this row once it exists instead of from the
            // pipeline.
            if (pipelineSetting == null)
            {
                UserPipelineSettings UserPipelineSetting = new()
                {
                    IsPin = pinDto.IsPin,
                    PipelineId = pinDto.PipelineId,
                    UserId = authUserId
                };
                await _context.UserPipelineSettings.AddAsync(UserPipelineSetting);
            }
            else
            {
                pipelineSetting.IsPin = pinDto.IsPin;
            }

            await _context.SaveChangesAsync();

        }

        /// <summary>
        /// Replaces the users or the teams linked to a pipeline: named links are kept or revived,
        /// new ones are added, and links not named are soft-deleted. Giving UserIds clears the team
        /// links, and giving TeamIds clears the user links. A top-level pipeline applies the lists
        /// to its children too, and nothing is written until the final save.
        /// </summary>
        public async Task TransferPipelineOwnershipAsync(Guid pipelineId, List<Guid>? UserIds, List<Guid>? TeamIds)
        {
            // The pipeline's own user and team links are loaded so existing rows can be revived
            // rather than duplicated; children come with their boards.
            var pipeline = await _context.Pipelines.Where(p => p.Id == pipelineId && !p.IsDeleted)
                    .Include(p => p.Children).ThenInclude(c => c.Boards)
                    .Include(p => p.PipelineUsers)
                    .Include(p => p.PipelineTeams)
                    .FirstOrDefaultAsync()
                    ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            if (pipeline.ParentId != null)
            {
                if (UserIds != null)
                {
                    // Assigning users empties the loaded team-link collection. Each requested user
                    // then gets its existing link revived, whether deleted or not, or a new row
                    // added through the context.
                    pipeline.PipelineTeams = [];
                    foreach (var userId in UserIds)
                    {
                        var exists = pipeline.PipelineUsers.Where(u => u.UserId == userId).FirstOrDefault();
                        if (exists == null)
                        {
                            PipelineUser PipelineUser = new()
                            {
                                UserId = userId,
                                PipelineId = pipeline.Id
                            };
                            await _context.PipelineUsers.AddAsync(PipelineUser);
                        }
                        else
                        {
                            exists.IsDeleted = false;
                        }
                    }
                    // Active links for users not in UserIds are re-read from the database one by
                    // one and soft-deleted; the lookup throws KeyNotFoundException if the database
                    // row is not active. With links for A and B and UserIds [B, C], A is flagged
                    // deleted, B is kept and C is added.
                    var currentuserIds = pipeline.PipelineUsers.Where(pu => !pu.IsDeleted).Select(pu => pu.UserId).Where(x => UserIds == null || !UserIds.Contains(x));
                    foreach (var currentuserId in currentuserIds)
                    {
                        var existing = await _context.PipelineUsers
                            .FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.UserId == currentuserId && pu.PipelineId == pipelineId)
                            ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                        existing.IsDeleted = true;
                    }
                }

                // When both lists are given, this block runs second, so it empties the user links
                // the block above just rebuilt. Teams follow the same keep, revive, add and flag
                // rules.
                if (TeamIds != null)
                {
                    pipeline.PipelineUsers = [];
                    foreach (var teamId in TeamIds)
                    {
                        var exists = pipeline.PipelineTeams.Where(u => u.TeamId == teamId).FirstOrDefault();
                        if (exists == null)
                        {
                            PipelineTeam PipelineTeam = new()
                            {
                                TeamId = teamId,
                                PipelineId = pipeline.Id
                            };
                            _context.PipelineTeams.Add(PipelineTeam);
                        }
                        else
                        {
                            exists.IsDeleted = false;
                        }
                    }
                    var currentTeamIds = pipeline.PipelineTeams.Select(pu => pu.TeamId).Where(x => TeamIds == null || !TeamIds.Contains(x));
                    foreach (var currentTeamId in currentTeamIds)
                    {
                        var existing = await _context.PipelineTeams.FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.TeamId == currentTeamId && pu.PipelineId == pipelineId)
                            ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                        existing.IsDeleted = true;
                    }
                }
            }

            // Top-level pipeline: the parent's own links are rebuilt first, then each child's.
            if (pipeline.ParentId == null)
            {
                if (UserIds != null)
                {
                    pipeline.PipelineTeams = [];
                    foreach (var userId in UserIds)
                    {
                        var parentExists = pipeline.PipelineUsers.Where(u => u.UserId == userId).FirstOrDefault();
                        if (parentExists == null)
                        {
                            PipelineUser parentPipelineUser = new()
                            {
                                UserId = userId,
                                PipelineId = pipeline.Id
                            };
                            // Parent user links are added to the loaded collection, so the lookups
                            // in the child loop below find them.
                            pipeline.PipelineUsers.Add(parentPipelineUser);
                        }
                        else
                            parentExists.IsDeleted = false;
                    }
                    // Active parent links for users outside UserIds are flagged here in memory,
                    // without a database lookup.
                    foreach (var parentUser in pipeline.PipelineUsers.Where(pu => !pu.IsDeleted && !UserIds.Contains(pu.UserId)))
                        parentUser.IsDeleted = true;
                    // Each child loses its team links and gets a kept, revived or new user link
                    // for every requested user; the parent link found for each user is revived as
                    // well.
                    foreach (var child in pipeline.Children)
                    {
                        child.PipelineTeams = [];
                        foreach (var userId in UserIds)
                        {
                            var exists = pipeline.PipelineUsers.Where(u => u.UserId == userId).FirstOrDefault();
                            if (exists == null)
                            {
                                PipelineUser PipelineUser = new()
                                {
                                    UserId = userId,
                                    PipelineId = pipeline.Id
                                };

                                PipelineUser childPipelineUser = new()
                                {
                                    UserId = userId,
                                    PipelineId = child.Id
                                };
                                child.PipelineUsers.Add(childPipelineUser);
                                await _context.PipelineUsers.AddAsync(PipelineUser);
                            }
                            else
                            {
                                var childExists = child.PipelineUsers.Where(pu => pu.UserId == userId).FirstOrDefault();
                                if (childExists == null)
                                {
                                    PipelineUser childPipelineUser = new()
                                    {
                                        UserId = userId,
                                        PipelineId = child.Id
                                    };
                                    child.PipelineUsers.Add(childPipelineUser);
                                }
                                else
                                    childExists.IsDeleted = false;
                                exists.IsDeleted = false;
                            }
                        }
                        // Active child links for users outside UserIds are re-read from the
                        // database and flagged deleted, and the lookup throws KeyNotFoundException
                        // when no active row is found.
                        var childIds = child.PipelineUsers.Where(pu => !pu.IsDeleted).Select(pu => pu.UserId).Where(x => UserIds == null || !UserIds.Contains(x));
                        foreach (var childId in childIds)
                        {

                            var existing = await _context.PipelineUsers.FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.UserId == childId && pu.PipelineId == child.Id)
                                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                            existing.IsDeleted = true;
                        }

                        var currentuserIds = pipeline.PipelineUsers.Where(pu => !pu.IsDeleted).Select(pu => pu.UserId).Where(x => UserIds == null || !UserIds.Contains(x));
                        foreach (var currentuserId in currentuserIds)
                        {

                            var existing = await _context.PipelineUsers.FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.UserId == currentuserId && pu.PipelineId == pipelineId)
                                ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                            existing.IsDeleted = true;
                        }
                    }
                }
                // Team assignment empties the user links of the parent and of each child. The team
                // work runs inside the loop over children, so a top-level pipeline without
                // children gets no team changes beyond losing its user links.
                if (TeamIds != null)
                {
                    pipeline.PipelineUsers = [];
                    foreach (var child in pipeline.Children)
                    {
                        child.PipelineUsers = [];
                        foreach (var teamId in TeamIds)
                        {
                            // A team without a parent link gets both a parent link and a child
                            // link. Otherwise the child link is kept, revived or added, and the
                            // parent link is revived.
                            var exists = pipeline.PipelineTeams.Where(u => u.TeamId == teamId).FirstOrDefault();
                            if (exists == null)
                            {
                                PipelineTeam PipelineTeam = new()
                                {
                                    TeamId = teamId,
                                    PipelineId = pipeline.Id
                                };

                                PipelineTeam childPipelineTeam = new()
                                {
                                    TeamId = teamId,
                                    PipelineId = child.Id
                                };
                                _context.PipelineTeams.Add(PipelineTeam);
                                child.PipelineTeams.Add(childPipelineTeam);
                            }
                            else
                            {
                                var childExists = child.PipelineTeams.Where(pu => pu.TeamId == teamId).FirstOrDefault();
                                if (childExists == null)
                                {
                                    PipelineTeam childPipelineTeam = new()
                                    {
                                        TeamId = teamId,
                                        PipelineId = child.Id
                                    };
                                    child.PipelineTeams.Add(childPipelineTeam);
                                }
                                else
                                {
                                    childExists.IsDeleted = false;
                                }
                                exists.IsDeleted = false;
                            }

                            // Inside the per-team loop, team links outside TeamIds, first on the
                            // child and then on the parent, are re-read from the database and
                            // flagged deleted. KeyNotFoundException is thrown when no active row
                            // is found.
                            var childIds = child.PipelineTeams.Select(pu => pu.TeamId).Where(x => TeamIds == null || !TeamIds.Contains(x)).ToList();
                            foreach (var childId in childIds)
                            {
                                var existing = await _context.PipelineTeams.FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.TeamId == childId && pu.PipelineId == child.Id)
                                    ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                                existing.IsDeleted = true;
                            }

                            var currentTeamIds = pipeline.PipelineTeams.Select(pu => pu.TeamId).Where(x => TeamIds == null || !TeamIds.Contains(x));
                            foreach (var currentTeamId in currentTeamIds)
                            {
                                var existing = await _context.PipelineTeams.FirstOrDefaultAsync(pu => pu.IsDeleted == false && pu.TeamId == currentTeamId && pu.PipelineId == pipelineId)
                                    ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

                                existing.IsDeleted = true;
                            }
                        }
                    }
                }
            }
            // One save writes every link change made above.
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Sets OnlyMeCanMove on a pipeline and, for a top-level one, on each loaded child.
        /// DeletePipelineBoardAsync reads this flag when choosing which deals to act on.
        /// </summary>
        public async Task UpdateOnlyMeCanMoveAsync(Guid pipelineId, PipelineUpdateOnlyMeCanMoveDto PipelineUpdateOnlyMeCanMoveDto)
        {
            var pipeline = await _context.Pipelines.Where(p => p.Id == pipelineId && !p.IsDeleted)
                    .Include(p => p.Children)
                    .FirstOrDefaultAsync()
                    ?? throw new KeyNotFoundException(ErrorMessages.NotFound);

            if (pipeline.ParentId != null)
            {

                pipeline.OnlyMeCanMove = PipelineUpdateOnlyMeCanMoveDto.OnlyMeCanMove;
            }

            if (pipeline.ParentId == null)
            {
                pipeline.OnlyMeCanMove = PipelineUpdateOnlyMeCanMoveDto.OnlyMeCanMove;

                foreach (var child in pipeline.Children)
                {
                    child.OnlyMeCanMove = PipelineUpdateOnlyMeCanMoveDto.OnlyMeCanMove;
                }
            }

            await _context.SaveChangesAsync();
        }
    }
}
