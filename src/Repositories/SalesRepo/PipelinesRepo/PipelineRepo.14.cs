using System.Linq.Expressions;
using System.Security.Cryptography;
using syreren.Data.DatabaseContext;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Services.JwtService;
using syreren.Utils.Enums;
using syreren.Utils.QueryExtensions;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph.Models;
using VisibilityLevel = syreren.Utils.Enums.RoleEnums.VisibilityLevel;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    public async Task<ResponseType> PinUnpinPipeline(pinDto pinDto)
    {
        ResponseType _response = new ResponseType();
        // A user id that is not a GUID throws here, before the try, so it is not turned into a 500
        // response.
        var authUserId = Guid.Parse(_jwt.ExtractUserId().ToString()!);
        try
        {
            // The filtered Include loads only the caller's setting row for this pipeline, so the
            // check below finds an existing row only for this user.
            var pipeline = await _context.Pipelines
                .Include(p => p.UserPipelineSettings!.Where(p => p.UserId == authUserId && p.PipelineId == pinDto.PipelineId))
                .Where(p => p.Id == pinDto.PipelineId)
                .FirstOrDefaultAsync();

            if (pipeline == null)
            {
                _response.StatusCode = 404;
                _response.Message = "No such pipeline found!";
                return _response;
            }

            // There is at most one setting row per user and pipeline: update the loaded row if it
            // exists, otherwise add one.
            if (pipeline.UserPipelineSettings is not null &&
                pipeline.UserPipelineSettings.Any(ups => ups.UserId == authUserId))
            {
                // Update existing pipe settings
                var existingSetting = pipeline.UserPipelineSettings.Where(ups => ups.UserId == authUserId).FirstOrDefault();
                existingSetting!.IsPin = pinDto.IsPin;
                _context.UserPipelineSettings.Update(existingSetting);
            }
            else
            {
                // Create new pipe setting
                var setting = new UserPipelineSettings
                {
                    UserId = authUserId,
                    PipelineId = pinDto.PipelineId,
                    IsPin = pinDto.IsPin
                };
                _context.UserPipelineSettings.Add(setting);
            }
            // The update or the insert is written in this single save.
            await _context.SaveChangesAsync();

            _response.StatusCode = 200;
            _response.Message = "Pipeline pin Update successfully!";
            return _response;
        }
        catch (Exception ex)
        {
            _response.StatusCode = 500;
            // The inner exception message is preferred, since EF Core wraps database errors in
            // DbUpdateException.
            _response.Message = ex.InnerException?.Message ?? ex.Message;
            return _response;
        }
    }

    public async Task<ResponseType> ViewPipelines(Guid userId, VisibilityLevel visibility)
    {
        ResponseType _response = new ResponseType();
        var authUserId = Guid.Parse(_jwt.ExtractUserId().ToString()!);
        var pipelines = new List<Pipeline>();
        var _viewPipelines = new List<ViewPipelineDto>();

        try
        {

            var TeamIds = new List<Guid>();
            // TeamIds is filled only for Team visibility. Every other level leaves it empty, and
            // Contains on it is then always false.
            if (visibility == VisibilityLevel.Team)
            {
                TeamIds = await _context.UserTeams
                    .Where(x => x.UserId == userId)
                    .Select(x => x.TeamId)
                    .ToListAsync();
            }

            // Filtering runs in memory after this load, so every pipeline and its related rows are
            // read whatever the visibility.
            var pipelinesFromDB = await _context.Pipelines
                .AsNoTracking().AsSplitQuery()
                .Include(p => p.PipelineTeams)!
                .ThenInclude(p => p.Team)!
                .Include(p => p.PipelineUsers)!
                .ThenInclude(p => p.User)!
                .Include(p => p.Children!)
                .ThenInclude(c => c.PipelineTeams!)
                .Include(p => p.Children!)
                .ThenInclude(p => p.PipelineUsers!)
                .Include(p => p.UserPipelineSettings!)
                .OrderBy(p => p.UserPipelineSettings!.FirstOrDefault(ups => ups.UserId == authUserId && ups.PipelineId == p.Id)!.Index ?? p.Index)
                .ToListAsync();

            // && binds tighter than ||, so this keeps a pipeline when (the visibility branch holds
            // and userId is a member) or (userId is a member and one of its teams is in TeamIds).
            // For Private or Organization, TeamIds is empty, so only direct membership of userId
            // counts.
            pipelines = pipelinesFromDB.Where(p => ((visibility ==
                                                        VisibilityLevel.Private &&
                                                        p.PipelineUsers!.Any(u => u.User.Id == userId)) || (
                                                       visibility ==
                                                       VisibilityLevel.Team &&
                                                       p.PipelineTeams!.Any(u =>
                                                           TeamIds.Contains(u.TeamId))) || visibility ==
                                                   VisibilityLevel.Organization)
                                                   &&
                                                   p.PipelineUsers!.Any(u => u.User.Id == userId)
                                               || (p.PipelineTeams!.Any(u => TeamIds.Contains(u.TeamId))
                                                   ||
                                                   p.PipelineUsers!.Any(u => u.User.Id == userId))
                                               && p.PipelineUsers!.Any(u => u.User.Id == userId)
                                               && p.PipelineTeams!.Any(u => TeamIds.Contains(u.TeamId))
                                               )
                .ToList();
            _viewPipelines = pipelines.Select(p => new ViewPipelineDto
            {
                Id = p.Id,
                Name = p.Name,
                WonResoan = p.WonResoan,
                LostReason = p.LostReason,
                Children = p.Children!.Select(c => new PipelineChildDto
                {
                    Id = c.Id,
                    Name = c.Name,
                    WonResoan = c.WonResoan,
                    LostReason = c.LostReason,
                    Children = c.Children!.Select(c => new PipelineGrandChildDto
                    {
                        Id = c.Id,
                        Name = c.Name,
                        WonResoan = c.WonResoan,
                        LostReason = c.LostReason,
                        Users = c.PipelineUsers!.Select(u => new UserViewDto
                        {
                            Id = u.User.Id,
                            FirstName = u.User.FirstName,
                            LastName = u.User.LastName,
                            Image = u.User.Image,
                        }).ToList(),
                        Teams = c.PipelineTeams!.Select(t => new TeamViewDto
                        {
                            TeamId = t.Team.Id,
                            TeamName = t.Team.Name,
                            TeamExtId = t.Team.ExtId
                        }).ToList()
                    }).ToList(),
                    Users = c.PipelineUsers!.Select(u => new UserViewDto
                    {
                        Id = u.User.Id,
                        FirstName = u.User.FirstName,
                        LastName = u.User.LastName,
                        Image = u.User.Image,
                    }).ToList(),
                    Teams = c.PipelineTeams!.Select(t => new TeamViewDto
                    {
                        TeamId = t.Team.Id,
                        TeamName = t.Team.Name,
                        TeamExtId = t.Team.ExtId
                    }).ToList()
                }).ToList(),
                Users = p.PipelineUsers!.Select(u => new UserViewDto
                {
                    Id = u.User.Id,
                    FirstName = u.User.FirstName,
                    LastName = u.User.LastName,
                    Image = u.User.Image,
                    
                }).ToList(),
                Teams = p.PipelineTeams!.Select(t => new TeamViewDto
                {
                    TeamId = t.Team.Id,
                    TeamName = t.Team.Name,
                    TeamExtId = t.Team.ExtId
                }).ToList()
            }).ToList();

            // An empty visible set is reported as 404, not as 200 with an empty list.
            if (!_viewPipelines.Any())
            {
                _response.StatusCode = 404;
                _response.Message = "Pipelines not found!";
                return _response;
            }

            _response.StatusCode = 200;
            _response.Message = "Pipelines fetched successfully!";
            _response.Data = _viewPipelines;
            return _response;
        }
        catch (Exception ex)
        {
            _response.StatusCode = 500;
            _response.Message = ex.InnerException?.Message ?? ex.Message;
            return _response;
        }
    }

}
