/*
 * Handles a pipeline's boards and related data: renaming and deleting boards, counting a
 * pipeline's activities, listing its teams for a dropdown and saving a user's pipeline order, plus
 * private helpers that stop the context tracking a loaded pipeline graph and that build numbered
 * clone names. Every public method reads the caller's id from the JWT, resolves it to the
 * account's parent id through ExtractParentId, and uses that id in most of its queries. Each
 * returns a ResponseType holding a status code, a message and sometimes data. Any exception is
 * caught and returned as a 500 carrying the inner exception's message if there is one.
 */
using syreren.Configurations;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.Response;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using syreren.Utils.Enums.RoleEnums;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    /// <summary>
    /// Sets each entity to Detached so the context no longer tracks it; detaching one entry does
    /// not detach its navigations, so each loaded collection is walked by hand. "singlePipeline"
    /// detaches the pipeline itself and its whole graph, "PipelineWithChilds" detaches the
    /// collections of each child pipeline, and any other type value does nothing. Every collection
    /// that gets iterated must be non-null.
    /// </summary>
    private void DetachIntities(Pipeline? singlePipeline, string type)
    {
        if(type == "singlePipeline" && singlePipeline != null)
        {
            _context.Entry(singlePipeline).State = EntityState.Detached;
            foreach (var products in singlePipeline.Products)
            {
                _context.Entry(products).State = EntityState.Detached;
            }
            foreach (var pipelineTeam in singlePipeline.PipelineTeams)
            {
                _context.Entry(pipelineTeam).State = EntityState.Detached;
            }
            foreach (var pipelineUser in singlePipeline.PipelineUsers)
            {
                _context.Entry(pipelineUser).State = EntityState.Detached;
            }
            foreach (var Board in singlePipeline.Boards)
            {
                _context.Entry(Board).State = EntityState.Detached;
                // Deals sit under boards, and notes, attachments, activities, tags and logs sit
                // under deals, so detaching goes two levels down.
                foreach (var Deals in Board.Deals)
                {
                    _context.Entry(Deals).State = EntityState.Detached;
                    
                    foreach (var Notes in Deals.Notes)
                    {
                        _context.Entry(Notes).State = EntityState.Detached;
                    }
                    foreach (var Attachments in Deals.Attachments)
                    {
                        _context.Entry(Attachments).State = EntityState.Detached;
                    }
                    foreach (var Activities in Deals.Activities)
                    {
                        _context.Entry(Activities).State = EntityState.Detached;
                    }
                    foreach (var tags in Deals.DealTags)
                    {
                        _context.Entry(tags).State = EntityState.Detached;
                    }
                    foreach (var dealLogs in Deals.DealLogs)
                    {
                        _context.Entry(dealLogs).State = EntityState.Detached;
                    }
                }
            }
        }
        // This branch reads singlePipeline.Children, so a non-null pipeline is required here as
        // well.
        if (type == "PipelineWithChilds" && singlePipeline.Children.Any())
        {
            foreach(var child in singlePipeline.Children)
            {
                foreach (var products in child.Products)
                {
                    _context.Entry(products).State = EntityState.Detached;
                }
                foreach (var pipelineTeam in child.PipelineTeams)
                {
                    _context.Entry(pipelineTeam).State = EntityState.Detached;
                }
                foreach (var pipelineUser in child.PipelineUsers)
                {
                    _context.Entry(pipelineUser).State = EntityState.Detached;
                }
                foreach (var Board in child.Boards)
                {
                    _context.Entry(Board).State = EntityState.Detached;
                    foreach (var Deals in Board.Deals)
                    {
                        _context.Entry(Deals).State = EntityState.Detached;

                        foreach (var Notes in Deals.Notes)
                        {
                            _context.Entry(Notes).State = EntityState.Detached;
                        }
                        foreach (var Attachments in Deals.Attachments)
                        {
                            _context.Entry(Attachments).State = EntityState.Detached;
                        }
                        foreach (var Activities in Deals.Activities)
                        {
                            _context.Entry(Activities).State = EntityState.Detached;
                        }
                        foreach (var tags in Deals.DealTags)
                        {
                            _context.Entry(tags).State = EntityState.Detached;
                        }
                        foreach (var dealLogs in Deals.DealLogs)
                        {
                            _context.Entry(dealLogs).State = EntityState.Detached;
                        }
                    }
                }
            }
            
        }
    }

    /// <summary>
    /// Builds the next free clone name among the caller account's pipelines (UserId equal to
    /// parentId), so the numbering is counted per account.
    /// </summary>
    private async Task<string> GetPipelineCloneName(string pipelineName)
    {
        Guid authUserId = _jwt.ExtractUserId();

        var extractParentId = new ExtractParentId(_context);
        Guid parentId = await extractParentId.GetParentIdAsync(authUserId);

        string baseName = pipelineName;
        string cloneSuffix = "- cloned";

        // Strips a trailing "- cloned", or everything from the last "- cloned(", so a clone of a
        // clone is numbered from the same base. For example, "Sales- cloned(2)" gives the base
        // "Sales" and not "Sales- cloned(2)- cloned".
        if (pipelineName.EndsWith(cloneSuffix))
        {
            baseName = pipelineName.Substring(0, pipelineName.Length - cloneSuffix.Length);
        }
        else if (pipelineName.Contains(cloneSuffix + "("))
        {
            int start = pipelineName.LastIndexOf(cloneSuffix + "(", StringComparison.Ordinal);
            baseName = pipelineName.Substring(0, start);
        }

        // Loads only the names that share the base plus suffix, so the unsuffixed original and
        // pipelines with other names are not counted.
        var existingNames = await _context.Pipelines
            .Where(p => p.Name.StartsWith(baseName + cloneSuffix) && p.UserId == parentId)
            .Select(p => p.Name)
            .ToListAsync();

        // The first clone gets no number. "Sales" becomes "Sales- cloned" unless that exact name
        // already exists; the suffix is appended with no space before it.
        if (!existingNames.Contains(baseName + cloneSuffix))
        {
            return baseName + cloneSuffix;
        }

        // Find the highest number clone
        var maxCloneNumber = existingNames
            .Where(name => name.StartsWith(baseName + cloneSuffix + "("))
            .Select(name =>
            {
                // Reads the text between the last '(' and the last ')', and a value that does not
                // parse counts as 0.
                int start = name.LastIndexOf('(') + 1;
                int end = name.LastIndexOf(')');
                return int.TryParse(name.Substring(start, end - start), out int num) ? num : 0;
            })
            .DefaultIfEmpty(0)
            .Max();

        // With "Sales- cloned" and "Sales- cloned(2)" present, the maximum is 2, so the result is
        // "Sales- cloned(3)". With only "Sales- cloned" present, it is "Sales- cloned(1)".
        return $"{baseName}{cloneSuffix}({maxCloneNumber + 1})";
    }


    /// <summary>
    /// to update the board
    /// </summary>
    public async Task<ResponseType> UpdateBoard(UpdateBoardDto dto)
    {
        ResponseType response = new ResponseType();

        try
        {
            //to find the board of the caller's account, and checks whether it is null or not
            Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(_jwt.ExtractUserId());
            // The board must belong to a pipeline owned by the caller's account; a board that
            // exists under another account gives the same 404 as one that does not exist.
            Board? board = await _context.Boards.FirstOrDefaultAsync(x => x.Id == dto.Id && x.Pipeline.UserId == parentId);
            if (board == null)
            {
                response.StatusCode = 404;
                response.Message = "board not found.";
                return response;
            }
            // to restrict if the board name should not be won and loss.
            if (dto.Name.ToLower() == "won" || dto.Name.ToLower() == "loss")
            {
                response.StatusCode = 409;
                response.Message = "board with the same name already exist.";
                return response;

            }
            board.Name = dto.Name;
            board.Color = dto.Color;
            // Update marks every column of the tracked board as modified, so Name and Color are
            // written along with the board's other fields.
            _context.Boards.Update(board);
            await _context.SaveChangesAsync();
            response.StatusCode = 200;
            response.Message = "board updated successfully.";
            return response;


        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            // Wrapping exceptions such as DbUpdateException keep the database's own message in
            // InnerException, which is why it is preferred.
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }

    }

    /// <summary>
    /// to delete the board and also we move the deals in to particular board
    /// </summary>
    public async Task<ResponseType> DeleteBoard(DeleteBoardDto dto)
    {
        ResponseType response = new ResponseType();

        // Holds the boards whose Index is shifted down once the deleted board is removed.
        List<Board> allBoards = new List<Board>();
        try
        {
            Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(_jwt.ExtractUserId());
            // Scoped like UpdateBoard: only a board in a pipeline of the caller's account can be
            // deleted.
            var board = await _context.Boards
                .Where(x => x.Id == dto.deleteBoardId && x.Pipeline.UserId == parentId)
                .FirstOrDefaultAsync();
            if (board == null)
            {
                response.StatusCode = 404;
                response.Message = "board not found.";
                return response;
            }

            // These are the deals that are on the board right now.
            var deals = await _context.Deals.Where(x => x.BoardId == dto.deleteBoardId).ToListAsync();

            // The board is deleted directly only when it holds no deals and no target board was
            // given. Otherwise the else branch moves the deals to moveToBoardId; with deals
            // present and no target, Guid.Parse(null) throws, so the request ends as a 500 with
            // nothing saved.
            if (!deals.Any() && dto.moveToBoardId == null)
            {
                /// to get get MovedForm in the deals but not null form
                var deal = await _context.Deals.Where(d => d.MovedFromId == dto.deleteBoardId).ToListAsync();

                if (deal != null)
                {
                    foreach (var d in deal)
                    {
                        d.MovedFromId = null;
                    }
                }
                _context.Deals.UpdateRange(deal);
                await _context.SaveChangesAsync();

                /// to remove the board
                _context.Boards.Remove(board);
                // Each SaveChangesAsync commits on its own. If a later step fails, the cleared
                // references or the removal stay saved.
                await _context.SaveChangesAsync();

                /// to Update the Index based on delete one
                allBoards = await _context.Boards.Where(b => b.PipelineId == board.PipelineId && b.Index > board.Index).ToListAsync();

                foreach (var bd in allBoards)
                {
                    bd.Index -= 1;
                }

                await _context.SaveChangesAsync();

                response.StatusCode = 200;
                response.Message = "Board deleted successfully.";
                return response;
            }
            else
            {
                foreach (var deal in deals)
                {
                    // A target that is not a valid Guid throws on the first deal, before any save,
                    // so no deal moves.
                    deal.BoardId = Guid.Parse(dto.moveToBoardId);
                    // A moved deal is no longer marked as coming from another board.
                    deal.MovedFromId = null;

                    // to add Reason.
                    if (dto.ReasonId is not null)
                    {
                        // Guid.Empty counts as no reason. Otherwise each moved deal gets its own
                        // DealReason row with the same ReasonId.
                        if (dto.ReasonId is Guid guid && guid != Guid.Empty)
                        {
                            var dealReasonList = new DealReason
                            {
                                DealId = deal.Id,
                                ReasonId = guid
                            };
                            _context.DealReasons.Add(dealReasonList);
                        }
                    }


                }
                // These deals are tracked by the context, so the SaveChangesAsync below also saves
                // their cleared MovedFromId, even though they are not passed to UpdateRange.
                foreach (var movedDeal in await _context.Deals.Where(d => d.MovedFromId == dto.deleteBoardId).ToListAsync())
                {
                    movedDeal.MovedFromId = null;
                }
                _context.Deals.UpdateRange(deals);
                await _context.SaveChangesAsync();

                /// to remove the board
                _context.Boards.Remove(board);
                await _context.SaveChangesAsync();

                /// to Update the Index based on delete one
                allBoards = await _context.Boards.Where(b => b.PipelineId == board.PipelineId && b.Index > board.Index).ToListAsync();

                foreach (var bd in allBoards)
                {
                    bd.Index -= 1;
                }

                await _context.SaveChangesAsync();


                response.StatusCode = 200;
                response.Message = "Board deleted successfully.";
                return response;
            }


        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }


    /// <summary>
    /// Returns three counts for the pipeline: activities still due later today, active or
    /// statusless activities that are overdue, and deals that have no activities. Boards named
    /// exactly "Won" or "Loss" are left out.
    /// </summary>
    public async Task<ResponseType> GetActivitiesCountAsync(Guid pipelineId,DealFilterBy? filter)
    {
        ResponseType response = new ResponseType();
        try
        {
            Guid userId = _jwt.ExtractUserId();
            string userTimezone = _jwt.ExtractTimezone();

            var extractParentId = new ExtractParentId(_context);
            Guid parentId = await extractParentId.GetParentIdAsync(userId);

            var getVisibilityLevel = new GetVisibilityLevel(_context);
            VisibilityLevel visibility = await getVisibilityLevel.GetVisibilityAsync(userId, "Deals");

            // Boards, deals and activities are loaded with the pipeline, because the activity
            // counts below are worked out in memory.
            Pipeline? currentPipeline = await _context.Pipelines
            .Include(query => query.Boards)  
                .ThenInclude(query => query.Deals)
                        .ThenInclude(query => query.Activities)
                .Where(query => query.Id == pipelineId)
                .FirstOrDefaultAsync();

            // allDeals is the deal query returned by the visibility and filter helpers; only
            // activities of deals that appear in it are counted.
            IQueryable<Deal> allDeals = await ApplyDealVisibilityFilter(pipelineId, parentId, userId, visibility);
            allDeals = await ApplyDealFilterBy(allDeals, filter, userId, parentId); 

            // An activity is kept only if its deal is both on a non-Won/Loss board of this
            // pipeline and in allDeals. The name comparison is exact and case-sensitive.
            var activities = currentPipeline.Boards
            .Where(b => b.Name != "Won" && b.Name != "Loss")
            .SelectMany(b => allDeals.Where(d => b.Deals.Contains(d)).SelectMany(d => d.Activities))
            .ToList();

            // The due moment is Date plus EndTime when EndTime is set, otherwise Date, and it is
            // converted to the user's timezone. It counts as today if it falls on today's local
            // date and is still ahead of now: at 10:00 local, an activity due at 15:00 today
            // counts and one due at 09:00 does not. Status is not checked here.
            int todayCount = activities.Count(a =>
            (a.EndTime.HasValue ? _timezoneHelper.ConvertToLocalTime(a.Date + a.EndTime.Value.ToTimeSpan(), userTimezone).Date : _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone).Date)== _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, userTimezone).Date       
            && (a.EndTime.HasValue ? _timezoneHelper.ConvertToLocalTime(a.Date + a.EndTime.Value.ToTimeSpan(), userTimezone): _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone)) > _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow, userTimezone)
            );

            // Uses the same due moment as above. An activity with no status or an Active status
            // that was due before now is overdue, so an activity due yesterday at 17:00 and still
            // active is counted.
            int overDueCount = activities.Count(a => 
            (a.ActivityStatus == null || a.ActivityStatus?.StatusType == ActivityStatusType.Active)
            && (a.EndTime.HasValue ? _timezoneHelper.ConvertToLocalTime(a.Date + a.EndTime.Value.ToTimeSpan(), userTimezone) : _timezoneHelper.ConvertToLocalTime(a.Date, userTimezone)) < _timezoneHelper.ConvertToLocalTime(DateTime.UtcNow,userTimezone)
            );

            // Runs over allDeals itself and uses each deal's own Board name, so a deal with no
            // activities is counted whether or not its board was loaded above.
            var withoutActivity = allDeals.Count(d => !d.Activities.Any() && d.Board.Name != "Won" && d.Board.Name != "Loss");


            var Counts = new ActivitiesCountsDto
            {
                Todays = todayCount,
                OverDue = overDueCount,
                Without = withoutActivity,
            };
            response.StatusCode = 200;
            response.Message = "Activities fetched successfully!";
            response.Data = Counts;
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }

    /// <summary>
    /// Works the same way as GetPipelineCloneName, but only looks at boards in the given pipeline,
    /// so each pipeline numbers its clones on its own. If "Lead- cloned" and "Lead- cloned(1)"
    /// exist, the result is "Lead- cloned(2)".
    /// </summary>
    private async Task<string> GetBoardCloneName(string boardName, Guid pipelineId)
    {
        string baseName = boardName;
        string cloneSuffix = "- cloned";

        if (boardName.EndsWith(cloneSuffix))
        {
            baseName = boardName.Substring(0, boardName.Length - cloneSuffix.Length);
        }
        else if (boardName.Contains(cloneSuffix + "("))
        {
            int start = boardName.LastIndexOf(cloneSuffix + "(", StringComparison.Ordinal);
            baseName = boardName.Substring(0, start);
        }

        var existingNames = await _context.Boards
            .Where(p => p.Name.StartsWith(baseName + cloneSuffix) && p.PipelineId == pipelineId)
            .Select(p => p.Name)
            .ToListAsync();

        if (!existingNames.Contains(baseName + cloneSuffix))
        {
            return baseName + cloneSuffix;
        }

        // Find the highest number clone
        var maxCloneNumber = existingNames
            .Where(name => name.StartsWith(baseName + cloneSuffix + "("))
            .Select(name =>
            {
                int start = name.LastIndexOf('(') + 1;
                int end = name.LastIndexOf(')');
                return int.TryParse(name.Substring(start, end - start), out int num) ? num : 0;
            })
            .DefaultIfEmpty(0)
            .Max();

        return $"{baseName}{cloneSuffix}({maxCloneNumber + 1})";
    }

    public async Task<ResponseType> PipeLineTeamsDDL(Guid pipelineId)
    {
        ResponseType response = new ResponseType();
        try
        {
            var authUserId = _jwt.ExtractUserId();

            var extractParentId = new ExtractParentId(_context);
            var parentId = await extractParentId.GetParentIdAsync(authUserId);


            // An inner join between the pipeline's teams and team memberships. A membership counts
            // if the member is the caller or the member's ParentId is the caller's account.
            // Grouping by team id and name returns each team once, however many members qualify,
            // and a team with no qualifying member is not returned.
            var teamData = await (from pt in _context.PipelineTeams
                                  join user in _context.UserTeams
                                  on pt.TeamId equals user.TeamId
                                  where pt.PipelineId == pipelineId &&
                                  (user.UserId == authUserId ? true : user.User.ParentId == parentId)
                                  group new { user, pt } by new { pt.TeamId, pt.Team.Name } into groupedTeams
                                  select new PipelineTeamDropDown()
                                  {
                                      TeamId = groupedTeams.Key.TeamId,
                                      TeamName = groupedTeams.Key.Name,
                                  }).AsNoTracking().ToListAsync();

            response.Data = teamData;
            response.StatusCode = 200;
            response.Message = "Team Data Retrived Successfully!";
            return response;
        }
        catch (Exception ex)
        {
            response.Message = ex.InnerException?.Message ?? ex.Message;
            response.StatusCode = 500;
            return response;
        }
    }

    /// <summary>
    /// Saves the caller's own position for a pipeline in UserPipelineSettings. The indexes of other
    /// pipelines are not shifted, so two pipelines can end up with the same index.
    /// </summary>
    public async Task<ResponseType> UpdatePipelineIndex(Guid pipelineId, int index)
    {
        ResponseType response = new ResponseType();
        try
        {
            Guid authUserId = _jwt.ExtractUserId();

            var extractParentId = new ExtractParentId(_context);
            Guid parentId = await extractParentId.GetParentIdAsync(authUserId);

            var pipeline = await _context.Pipelines.Where(p => p.Id == pipelineId)
                .FirstOrDefaultAsync();

            // An unknown pipeline id changes nothing, and the response still uses status 200 with
            // this message.
            if (pipeline is null)
            {
                response.StatusCode = 200;
                response.Message = "Please provide a valid pipeline id!";
                return response;
            }

            var existingSetting = await _context.UserPipelineSettings
                        .FirstOrDefaultAsync(ups => ups.PipelineId == pipelineId && ups.UserId == authUserId);

                // Upsert: each user has at most one settings row per pipeline, so an existing row
                // gets the new index and a new row is added only when there is none.
                if (existingSetting != null)
                {
                    existingSetting.Index = index;
                    _context.UserPipelineSettings.Update(existingSetting);
                }
                else
                {
                    var newSetting = new UserPipelineSettings
                    {
                        UserId = authUserId,
                        PipelineId = pipelineId,
                        Index = index
                    };
                    _context.UserPipelineSettings.Add(newSetting);
                }

                await _context.SaveChangesAsync();

            response.StatusCode = 200;
            response.Message = "Pipeline updated successfully.";
            return response;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
            return response;
        }
    }
}
