/*
 * Reads sales pipelines, and builds pipeline deal queries, for the signed-in user, shaped by the
 * user's place in an account hierarchy and by a per-module visibility level. Each pipeline method
 * takes the user id from the JWT, resolves the account's parent id and the "Pipelines" visibility,
 * then either loads pipelines owned by the parent account or hands off to
 * FetchPipelinesForChildUser, which limits results to pipelines linked to the user or the user's
 * teams. Every pipeline is projected into ViewPipelineDto with its teams, users and children, plus
 * a pin flag and a sort index taken from the caller's own UserPipelineSettings row when one
 * exists. Query failures inside the try blocks come back as ResponseType status codes (200, 404,
 * 500) instead of exceptions.
 */
using AutoMapper;
using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using System.Reflection;
using VisibilityLevel = syreren.Utils.Enums.RoleEnums.VisibilityLevel;


namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        /// <summary>
        /// All queries run against this context, and the ExtractParentId and GetVisibilityLevel
        /// helpers are built per call around the same instance.
        /// </summary>
        private readonly DatabaseContext _context;
        private readonly ILogger<PipelineRepo> _logger;
        /// <summary>
        /// Supplies the signed-in user's id; the pipeline methods read authUserId from here instead
        /// of taking it as a parameter.
        /// </summary>
        private readonly IJwtToken _jwt;
        private readonly IMapper _mapper;
        private readonly ITimezoneHelper _timezoneHelper;

        /// <summary>
        /// The parameter named _jwt shadows the field of the same name, so the assignment below
        /// needs the this. qualifier.
        /// </summary>
        public PipelineRepo(ILogger<PipelineRepo> logger, DatabaseContext dbContext, IJwtToken _jwt, IMapper mapper, ITimezoneHelper timezoneHelper)
        {
            _context = dbContext;
            _logger = logger;
            this._jwt = _jwt;
            _mapper = mapper;
            _timezoneHelper = timezoneHelper;
        }
        #region Get Pipeline Details 
        /// <summary>
        /// On the parent-or-All path this returns a list holding the requested pipeline's parent
        /// entry with all of that parent's children nested inside, not the requested pipeline
        /// alone. Other users get their full visible list from FetchPipelinesForChildUser.
        /// </summary>
        public async Task<ResponseType> GetPipelineDetails(Guid pipelineId)
        {
            var response = new ResponseType();
            // These lookups sit outside the try, so a failure in token extraction, the Guid
            // conversion or the parent and visibility queries propagates to the caller instead of
            // becoming a 500 response.
            var userClaimsResponse = _jwt.ExtractUserId();
            Guid authUserId = new Guid(userClaimsResponse.ToString());
            var extractService = new ExtractParentId(_context);
            var parentId = await extractService.GetParentIdAsync(authUserId);
            var getVisibilityLevel = new GetVisibilityLevel(_context);
            var visibility = await getVisibilityLevel.GetVisibilityAsync(authUserId, "Pipelines");
            try
            {
                // The account-wide view applies when the resolved parent id equals the caller's
                // own id or when the caller's Pipelines visibility is All; every other level falls
                // through to the restricted path.
                if (parentId == authUserId || visibility == VisibilityLevel.All)
                {
                    // This lookup only confirms that the pipeline exists and reads its ParentId
                    // for the next query.
                    var parentPipeline = await _context.Pipelines
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Where(p => p.Id == pipelineId)
                        .FirstOrDefaultAsync();
                    if(parentPipeline == null)
                    {
                        return new ResponseType
                        {
                            StatusCode = 404,
                            Message = "Pipeline not found"
                        };
                    }
                    // Loads the row whose Id equals the requested pipeline's ParentId. For a
                    // top-level pipeline ParentId is null, no row matches, and the empty-list
                    // check below returns 404. Index prefers the caller's own settings index over
                    // the pipeline's: an override of 3 on a default of 1 gives 3, and with no
                    // settings row FirstOrDefault yields null, so the result is 1.
                    var data = await _context.Pipelines
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Where(p => p.Id == parentPipeline.ParentId)
                        .Include(p => p.Children)
                        .Include(p => p.PipelineUsers)
                        .ThenInclude(p => p.User)
                        .Include(p => p.PipelineTeams)
                        .ThenInclude(p => p.Team)
                        .Include(p => p.UserPipelineSettings)
                        .Select(pipeline => new ViewPipelineDto
                        {
                            Id = pipeline.Id,
                            Name = pipeline.Name,
                            IsPin = pipeline.UserPipelineSettings
                            .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                            .Select(p => p.IsPin)
                            .FirstOrDefault(),
                            Teams = pipeline.PipelineTeams != null
                                  ? pipeline.PipelineTeams.Select(pt => new PipelineTeamDto
                                  {
                                      TeamId = pt.TeamId,
                                      Name = pt.Team.Name
                                  }).ToList()
                                  : null,
                            Users = pipeline.PipelineUsers != null
                                  ? pipeline.PipelineUsers.Select(pu => new PipelineUserDto
                                  {
                                      UserId = pu.UserId,
                                      Name = pu.User.Name
                                  }).ToList()
                                  : null,
                            Children = pipeline.Children.Select(child => new PipelineChildrens
                            {
                                Id = child.Id,
                                Name = child.Name,
                                IsPin = pipeline.UserPipelineSettings
                                .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                                .Select(p => p.IsPin)
                                .FirstOrDefault(),
                                ParentId = child.ParentId,
                                Teams = child.PipelineTeams.Select(pt => new PipelineTeamDto
                                {
                                    TeamId = pt.TeamId,
                                    Name = pt.Team.Name
                                }).ToList(),
                                Users = child.PipelineUsers.Select(pt => new PipelineUserDto
                                {
                                    UserId = pt.UserId,
                                    Name = pt.User.Name

                                }).ToList()
                            }).ToList(),
                            Index = pipeline.UserPipelineSettings
                                .Where(ups => ups.UserId == authUserId && ups.PipelineId == pipeline.Id)
                                .Select(ups => ups.Index)
                                .FirstOrDefault() ?? pipeline.Index
                        })
                        .ToListAsync();

                    // An empty list here means no pipeline had the requested pipeline's ParentId
                    // as its Id.
                    if (!data.Any())
                    {
                        response.StatusCode = 404;
                        response.Message = "Pipelines not found!";
                        return response;
                    }

                    response.StatusCode = 200;
                    response.Message = "Pipelines fetch successfully!";
                    response.Data = data;
                    return response;
                }
                else
                {
                    // pipelineId is not passed on, so these users receive the same list
                    // GetPipelines would give them.
                    return await FetchPipelinesForChildUser(authUserId, visibility);
                }
            }
            catch (Exception ex)
            {
                // Prefers the inner exception's message, where wrapping exceptions such as EF
                // Core's carry the database error, and falls back to the outer message.
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }
        #endregion
        #region Get all Pipelines
        /// <summary>
        /// Returns the top-level pipelines the caller may see and chooses between the same two
        /// paths as GetPipelineDetails. Here the identity and visibility lookups are inside the
        /// try, so their failures also become a 500.
        /// </summary>
        public async Task<ResponseType> GetPipelines()
        {
            var response = new ResponseType();
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                var extractService = new ExtractParentId(_context);
                var parentId = await extractService.GetParentIdAsync(authUserId);
                var getVisibilityLevel = new GetVisibilityLevel(_context);
                var visibility = await getVisibilityLevel.GetVisibilityAsync(authUserId, "Pipelines");
                // A non-root user with All visibility still gets the root account's pipelines,
                // because FetchPipelinesForParent filters UserId by parentId, not by authUserId.
                if (parentId == authUserId || visibility == VisibilityLevel.All)
                {
                    return await FetchPipelinesForParent(parentId);
                }
                else
                {
                    return await FetchPipelinesForChildUser(authUserId, visibility);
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
        /// Lists the top-level pipelines (ParentId null) owned by the given account id, each with
        /// its direct children nested, ordered by the caller's personal index. Ownership is matched
        /// on parentId while pin and index overrides come from the signed-in user's own settings,
        /// so users of one account see the same pipelines, each in their own order.
        /// </summary>
        private async Task<ResponseType> FetchPipelinesForParent(Guid parentId)
        {
            var response = new ResponseType();
            try
            {
                Guid authUserId = _jwt.ExtractUserId();
                var extractService = new ExtractParentId(_context);
                // The OrderBy key has the same meaning as the Index projected below: the caller's
                // UserPipelineSettings index if set, else Pipeline.Index. Example: pipeline A
                // (default 2, override 0) and pipeline B (default 1, no override) get keys 0 and
                // 1, so A sorts before B.
                var data = await _context.Pipelines
                    .AsSplitQuery()
                    .AsNoTracking()
                    .Include(p => p.PipelineTeams)
                    .Include(p => p.PipelineUsers)
                    .Include(p => p.Children)
                    .ThenInclude(c => c.PipelineTeams)
                    .ThenInclude(c => c.Team)
                    .Include(p => p.Children)
                    .ThenInclude(p => p.PipelineUsers)
                    .ThenInclude(p => p.User)
                    .Include(p => p.UserPipelineSettings)
                    .Where(p => p.ParentId == null && p.UserId == parentId)
                    .OrderBy(p => p.UserPipelineSettings
                        .FirstOrDefault(ups => ups.UserId == authUserId && ups.PipelineId == p.Id).Index ?? p.Index)
                    .AsSplitQuery()
                    .Select(pipeline => new ViewPipelineDto
                    {
                        Id = pipeline.Id,
                        Name = pipeline.Name,
                        IsPin = pipeline.UserPipelineSettings
                            .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                            .Select(p => p.IsPin)
                            .FirstOrDefault(),
                        Teams = pipeline.PipelineTeams != null
                              ? pipeline.PipelineTeams.Select(pt => new PipelineTeamDto
                              {
                                  TeamId = pt.TeamId,
                                  Name = pt.Team.Name
                              }).ToList()
                              : null,
                        Users = pipeline.PipelineUsers != null
                              ? pipeline.PipelineUsers.Select(pu => new PipelineUserDto
                              {
                                  UserId = pu.UserId,
                                  Name = pu.User.Name
                              }).ToList()
                              : null,
                        Children = pipeline.Children.Select(child => new PipelineChildrens
                        {
                            Id = child.Id,
                            Name = child.Name,
                            IsPin = pipeline.UserPipelineSettings
                                .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                                .Select(p => p.IsPin)
                                .FirstOrDefault(),
                            ParentId = child.ParentId,
                            Teams = child.PipelineTeams.Select(pt => new PipelineTeamDto
                            {
                                TeamId = pt.TeamId,
                                Name = pt.Team.Name
                            }).ToList(),
                            Users = child.PipelineUsers.Select(pt => new PipelineUserDto
                            {
                                UserId = pt.UserId,
                                Name = pt.User.Name

                            }).ToList()
                        }).ToList(),
                        Index = pipeline.UserPipelineSettings
                                .FirstOrDefault(ups => ups.UserId == authUserId && ups.PipelineId == pipeline.Id).Index ?? pipeline.Index
                    })
                    .ToListAsync();

                // An account with no top-level pipelines yields 404 rather than a 200 with an
                // empty list, so callers should read 404 as possibly meaning none exist yet.
                if (!data.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Pipelines not found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Pipelines fetched successfully!";
                response.Data = data;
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
        /// Builds the restricted list for users who are neither the root account nor at All
        /// visibility. userId decides which pipelines are visible, while authUserId, read again
        /// from the token, picks the pin and index overrides; both callers shown pass the token's
        /// own id, so the two match.
        /// </summary>
        private async Task<ResponseType> FetchPipelinesForChildUser(Guid userId, VisibilityLevel visibility)
        {
            var response = new ResponseType();
            try
            {
                Guid authUserId = new Guid(_jwt.ExtractUserId().ToString());
                var extractService = new ExtractParentId(_context);

                IQueryable<Pipeline> pipelineQuery;

                // Team visibility adds top-level pipelines linked to any of the user's teams to
                // those assigned to the user directly. Every other level reaching here keeps only
                // direct assignments.
                if (visibility == VisibilityLevel.Team)
                {
                    // Team ids are loaded first so the list can be passed into the Contains check
                    // below. A user with no teams gets an empty list, and then only direct user
                    // assignments match.
                    var teamIds = await _context.UserTeams
                        .Where(x => x.UserId == userId)
                        .Select(x => x.TeamId)
                        .ToListAsync();

                    // IgnoreQueryFilters switches off any global query filters configured on the
                    // model for this whole query, so rows those filters would hide can appear.
                    pipelineQuery = _context.Pipelines
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Include(p => p.PipelineTeams)
                        .Include(p => p.UserPipelineSettings)
                        .IgnoreQueryFilters()
                        .Where(p => p.ParentId == null &&
                               (p.PipelineTeams.Any(pt => teamIds.Contains(pt.TeamId)) ||
                                p.PipelineUsers.Any(pu => pu.UserId == userId)));
                }
                else
                {
                    // Only pipelines with a PipelineUsers row for this user qualify; team links
                    // are not considered at this level.
                    pipelineQuery = _context.Pipelines
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Include(p => p.PipelineUsers)
                        .Include(p => p.UserPipelineSettings)
                        .IgnoreQueryFilters()
                        .Where(p => p.ParentId == null && p.PipelineUsers.Any(pu => pu.UserId == userId));
                }

                // Includes, ordering and projection are added to whichever filtered query was
                // chosen, so both levels return the same DTO shape and the same
                // override-then-default ordering as FetchPipelinesForParent.
                var data = await pipelineQuery
                  .Include(p => p.Children)
                    .Include(p => p.PipelineUsers)
                    .ThenInclude(p => p.User)
                    .Include(p => p.PipelineTeams)
                    .ThenInclude(p => p.Team)
                    .OrderBy(p => p.UserPipelineSettings
                    .Where(ups => ups.UserId == authUserId && ups.PipelineId == p.Id)
                    .Select(ups => ups.Index)
                    .FirstOrDefault() ?? p.Index)
                  .Select(pipeline => new ViewPipelineDto
                  {
                      Id = pipeline.Id,
                      Name = pipeline.Name,
                      IsPin = pipeline.UserPipelineSettings
                            .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                            .Select(p => p.IsPin)
                            .FirstOrDefault(),
                      Teams = pipeline.PipelineTeams != null
                            ? pipeline.PipelineTeams.Select(pt => new PipelineTeamDto
                            {
                                TeamId = pt.TeamId,
                                Name = pt.Team.Name
                            }).ToList()
                            : null,
                      Users = pipeline.PipelineUsers != null
                            ? pipeline.PipelineUsers.Select(pu => new PipelineUserDto
                            {
                                UserId = pu.UserId,
                                Name = pu.User.Name
                            }).ToList()
                            : null,
                      Children = pipeline.Children.Select(child => new PipelineChildrens
                      {
                          Id = child.Id,
                          Name = child.Name,
                          IsPin = pipeline.UserPipelineSettings
                                .Where(p => p.UserId == authUserId && p.PipelineId == pipeline.Id)
                                .Select(p => p.IsPin)
                                .FirstOrDefault(),
                          ParentId = child.ParentId,
                          Teams = child.PipelineTeams.Select(pt => new PipelineTeamDto
                          {
                              TeamId = pt.TeamId,
                              Name = pt.Team.Name
                          }).ToList(),
                          Users = child.PipelineUsers.Select(pt => new PipelineUserDto
                          {
                              UserId = pt.UserId,
                              Name = pt.User.Name

                          }).ToList()
                      }).ToList(),
                      Index = pipeline.UserPipelineSettings
                                .Where(ups => ups.UserId == authUserId && ups.PipelineId == pipeline.Id)
                                .Select(ups => ups.Index)
                                .FirstOrDefault() ?? pipeline.Index
                  })
                  .ToListAsync();

                // An empty visible set gives 404, which GetPipelineDetails and GetPipelines pass
                // straight through to their callers.
                if (!data.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "Pipelines not found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Pipelines fetched successfully!";
                response.Data = data;
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }
        #endregion
        #region Get Pipeline

        /// <summary>
        /// Builds, but does not run, a deal query for one pipeline, narrowed by visibility rules
        /// like those for the pipeline lists. Root users and All visibility see deals owned by the
        /// root account; Team visibility sees deals linked to the user's teams or assigned to the
        /// user or any teammate; every remaining level sees only deals assigned to the user. The
        /// Team branch runs two lookups before returning, so it hits the database at once.
        /// </summary>
        private async Task<IQueryable<Deal>> ApplyDealVisibilityFilter(Guid pipelineId, Guid parentId, Guid userId, VisibilityLevel visibility)
        {
            // Deals reach a pipeline only through their Board, so every branch filters on
            // Board.PipelineId.
            if (userId == parentId || visibility == VisibilityLevel.All)
            {
                return _context.Deals
                    .Include(x => x.Board)
                    .AsNoTracking()
                    .Include(x => x.DealTeams)
                    .AsNoTracking()
                    .Include(x => x.DealUsers)
                    .AsNoTracking()
                    .Include(x => x.Activities)
                    .AsNoTracking()
                    .Where(d => d.Board.PipelineId == pipelineId && d.UserId == parentId);
            }
            else if (visibility == VisibilityLevel.Team)
            {
                // First step: the teams the user belongs to.
                var teamIds = await _context.UserTeams
                    .Where(x => x.UserId == userId)
                    .Select(x => x.TeamId)
                    .ToListAsync();

                // Second step: every member of those teams, deduplicated, so that deals assigned
                // to a teammate also qualify. Example: a user in team T with members U1 and U2
                // gives the user, U1 and U2, because the user's own UserTeams row matches T too.
                var teamUserIds = await _context.UserTeams
                    .Where(ut => teamIds.Contains(ut.TeamId))
                    .Select(ut => ut.UserId)
                    .Distinct()
                    .ToListAsync();

                // A deal matches if any one of the three links holds. With no teams, both id lists
                // are empty and only direct assignment to the user remains.
                return _context.Deals
                    .Include(x => x.Board)
                    .AsNoTracking()
                    .Include(x => x.DealTeams)
                    .AsNoTracking()
                    .Include(x => x.DealUsers)
                    .AsNoTracking()
                    .Include(x => x.Activities)
                    .AsNoTracking()
                    .Where(d => d.Board.PipelineId == pipelineId && (
                        d.DealTeams.Any(dt => teamIds.Contains(dt.TeamId)) ||
                        d.DealUsers.Any(du => du.UserId == userId) ||
                        d.DealUsers.Any(du => teamUserIds.Contains(du.UserId))
                    ));
            }
            else
            {
                // Any level other than All or Team lands here and sees only deals where the user
                // appears in DealUsers, whoever owns the deal.
                return _context.Deals
                    .Include(x => x.Board)
                    .AsNoTracking()
                    .Include(x => x.DealTeams)
                    .AsNoTracking()
                    .Include(x => x.DealUsers)
                    .AsNoTracking()
                    .Include(x => x.Activities)
                    .AsNoTracking()
                    .Where(d => d.Board.PipelineId == pipelineId && d.DealUsers.Any(du => du.UserId == userId));
            }
        }
        #endregion
	}
}
