// Out of the build (README): PipelineRepo.Pin.cs lines 78-217 of the first commit, ViewPipelines: no caller; it needs PipelineChildDto/PipelineGrandChildDto/UserViewDto/TeamViewDto, which exist nowhere, and repeats GetPipelines (PipelineRepo.cs).
    public async Task<ResponseType> ViewPipelines(Guid userId, VisibilityLevel visibility)
    {
        ResponseType _response = new ResponseType();
        var authUserId = _jwt.ExtractUserId();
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
                .ThenInclude(t => t.Team)
                .Include(p => p.Children!)
                .ThenInclude(p => p.PipelineUsers!)
                .ThenInclude(u => u.User)
                .Include(p => p.Children!)
                .ThenInclude(c => c.Children!)
                .ThenInclude(c => c.PipelineTeams!)
                .ThenInclude(t => t.Team)
                .Include(p => p.Children!)
                .ThenInclude(c => c.Children!)
                .ThenInclude(c => c.PipelineUsers!)
                .ThenInclude(u => u.User)
                .Include(p => p.UserPipelineSettings!)
                .OrderBy(p => p.UserPipelineSettings!.FirstOrDefault(ups => ups.UserId == authUserId && ups.PipelineId == p.Id)!.Index ?? p.Index)
                .ToListAsync();

            // && binds tighter than ||, so this keeps a pipeline when (the visibility branch holds
            // and userId is a member) or one of its teams is in TeamIds or userId is a member.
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
                                               || p.PipelineUsers!.Any(u => u.User.Id == userId)
                                               || p.PipelineTeams!.Any(u => TeamIds.Contains(u.TeamId))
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
