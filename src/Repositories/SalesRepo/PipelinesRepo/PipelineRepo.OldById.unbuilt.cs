// Out of the build (README): PipelineRepo.cs lines 425-1134 of the first commit, the old GetPipelineByIdOld/GetPipeline (written against another schema; the built copy is GetPipelineById in PipelineRepo.ById.cs) and ValidateSortBy, which only they call.
		/// <summary>
		/// Follows the same flow as GetPipeline: visibility filter, owner currency, then an
		/// activity or kanban view. It has no search on the kanban view.
		/// </summary>
		public async Task<DynamicResponseType<PiplelineDisplayTypeResponse>> GetPipelineByIdOld(PaginationFilter paginationFilter, Guid pipelineId, string displayType, string activityType, DealFilterBy? filter, string order, string sortBy)
		{
			try
			{
				var userClaimsResponse = _jwt.ExtractUserId();
				Guid authUserId = new Guid(userClaimsResponse);
                var extractService = new ExtractParentId(_context);
                var parentId = await extractService.GetParentIdAsync(authUserId);
                var getVisibilityLevel = new GetVisibilityLevel(_context);
                var visibility = await getVisibilityLevel.GetVisibilityAsync(authUserId, "Deals");
                var query = await ApplyDealVisibilityFilter(pipelineId, parentId, authUserId, visibility);
				var totalCount = 0;
                var totalActivityCount = 0;
                var parentPipeline = await _context.Pipelines
                       .AsNoTracking()
                       .AsSplitQuery()
                       .Where(p => p.Id == pipelineId)
                       .FirstOrDefaultAsync();
                if (parentPipeline == null)
                {
					return new DynamicResponseType<PiplelineDisplayTypeResponse>
					{
						StatusCode = 404,
						Message = "Pipeline not found!",
					};
				}
                // The currency comes from the owner of the requested pipeline, so it must be read
                // before the reassignment below.
                var currency = await _context.User.Where(x => x.Id == parentPipeline.UserId)
                    .Select(x => x.CurrencyType).FirstOrDefaultAsync();
                // After this point, activities are matched on the parent of the requested
                // pipeline, while deals still use the requested id.
                parentPipeline = await _context.Pipelines
                        .AsNoTracking()
                        .AsSplitQuery()
                        .Where(p => p.Id == parentPipeline.ParentId)
                        .FirstOrDefaultAsync();
                if (displayType.ToLower() == "activity")
				{
					IQueryable<Activity> activityQuery = null;
					// Comparisons are case-insensitive, and every branch requires the caller to be
					// among the activity's assigned users.
					if (activityType.ToLower() == "upcoming")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
						      .Include(x => x.Users)
							  .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId));
					}
					else if (activityType.ToLower() == "over due")
					{
                        // Overdue means open and due before the user's local date, so activities
                        // due today are excluded.
                        var today = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date;
                        activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.DueDate.Date < today && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId));
					}
					else if (activityType.ToLower() == "meeting")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002"));
					}
					else if (activityType.ToLower() == "call")
					{
                        activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001"));
					}
					else if (activityType.ToLower() == "todo")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003"));
					}
					else if (activityType.ToLower() == "meeting/call/todo")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) &&
							(x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002")));
					}
					else if (activityType.ToLower() == "completed meeting")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002"));
					}
					else if (activityType.ToLower() == "completed call")
					{
						activityQuery = _context.Activities
                              .Include(x => x.ActivityUsers)
                              .Include(x => x.Users)
                            .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001"));
					}
					else if (activityType.ToLower() == "completed todo")
					{
						activityQuery = _context.Activities
						.Include(x => x.ActivityUsers)
						.Include(x => x.Users)
						.Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003"));
					}
					else if (activityType.ToLower() == "completed meeting/call/todo")
					{
						activityQuery = _context.Activities
						.Include(x => x.ActivityUsers)
						.Include(x => x.Users)
						.Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) &&
						(x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002")));
					}
					else
					{
						activityQuery = _context.Activities
						.Include(x => x.ActivityUsers)
						.Include(x => x.Users)
						.Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.ActivityUsers.Any(au => au.UserId == authUserId));
					}
					if(filter != null)
					{
						// The week runs Sunday to Saturday; on a Wednesday it starts 3 days back.
						// The month runs from day 1 to the day before the next month's first day.
						var today = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date;
						var localTodayStart = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date;
                        // This is the last tick of the day, which makes the Today range inclusive
                        // through 23:59:59.9999999.
                        var localTodayEnd = localTodayStart.AddDays(1).AddTicks(-1);
                        var startOfWeek = today.AddDays(-(int)today.DayOfWeek); // Assuming Sunday as the start of the week
                        var endOfWeek = startOfWeek.AddDays(6);
                        var startOfMonth = new DateTime(today.Year, today.Month, 1);
                        var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1);

                        if (filter == DealFilterBy.Today)
                        {
                            activityQuery = activityQuery.Where(d => d.DueDate >= localTodayStart && d.DueDate <= localTodayEnd);
                        }
                        else if(filter == DealFilterBy.Week)
                        {
                            activityQuery = activityQuery.Where(x => x.DueDate >= startOfWeek.Date && x.DueDate <= endOfWeek.Date);
                        }
						else if(filter == DealFilterBy.Month)
						{
							activityQuery = activityQuery.Where(x => x.DueDate >= startOfMonth.Date && x.DueDate <= endOfMonth.Date);
						}
						else if(filter == DealFilterBy.Overall)
						{
							activityQuery = activityQuery.Where(x => x.DueDate >= DateTime.Now.Date);
						}
					}
					// Counted before sorting and paging, so the total covers every filtered
					// activity.
					totalActivityCount  = activityQuery.Count();
					activityQuery = activityQuery.AsSplitQuery();
                    // Only the exact lowercase "asc" gives ascending order; anything else is
                    // descending.
                    if(order == "asc")
                    {
                        activityQuery = activityQuery.OrderBy($"{ValidateSortBy(sortBy)} ascending");
                    }
                    else
                    {
                        activityQuery = activityQuery.OrderBy($"{ValidateSortBy(sortBy)} descending");
                    }
                    // Page 3 with size 20 skips 40 rows and takes 20.
                    var activities = await activityQuery
						.Skip((paginationFilter.PageNumber - 1) * (int)paginationFilter.PageSize)
						.Take((int)paginationFilter.PageSize)
						.ToListAsync();
					return new DynamicResponseType<PiplelineDisplayTypeResponse>
					{
						StatusCode = 200,
						Message = "Pipeline fetched successfully!",
						TotalRecords = totalActivityCount,
						Data = new PiplelineDisplayTypeResponse
						{
							ActivityDisplayType = activities.Select(x => new ActivityDisplayType
							{
								Title = x.Title,
								ActivityId = x.Id,
                                Completed = x.Completed,
                                DealId = x.DealId,
								PipelineId = parentPipeline.Id,
								AssignedTo = x.ActivityUsers
                                .Select(x => new AssignedTo { Id = x.User.Id, Name = x.User.Name })
								.ToList(),
								BoardId = x.Deal.BoardId,
								DealTitle = x.Deal.DealTitle,
								DueTime = x.DueTime,
								DueDate = x.DueDate,
								RelatedTo = x.Deal.Contact.ContactName,
                                DealCurrency = x.Deal.IsoCurrencyCode
                            }).ToList(),
                            Currency = currency
						}
					};
                }
				else if (displayType.ToLower() == "kanban")
				{
                   
                    // Counted before paging, so TotalRecords is the full visible deal count.
                    totalCount = query.Count();
                    // Newest deals first. Paging starts at page 1, so page 2 with size 10 skips 10
                    // rows. The projection rules are the same as in GetPipeline: closed before won
                    // for BoardStatus, the first phone detail only, and null for empty sets.
                    var deal = query
                   .OrderByDescending(d => d.DateCreated)
                   .Skip((paginationFilter.PageNumber - 1) * (int)paginationFilter.PageSize)
                   .Take((int)paginationFilter.PageSize)
                   .Select(deal => new ViewPipelineDealKanbanDto()
                   {
                       DealId = deal.Id,
                       DealTitle = deal.DealTitle,
					   BoardId = deal.BoardId,
					   BoardName = deal.Board.Name,
                       ContactId = deal.ContactId,
                       ContactName = deal.Contact != null ? deal.Contact.ContactName : null,
                       WarningDays = (int)(DateTime.Now.Date - deal.BoardDate.Value.Date).TotalDays,
                       Index = deal.Index,
                       ExpectedGrossValue = deal.ExpectedGrossValue,
                       GrossValue = deal.GrossValue,
                       IsoCurrencyCode=deal.IsoCurrencyCode,
                       ExchangeRate=deal.ExchangeRate,
                       IsPin = deal.DealUsers.Any(u => u.UserId == authUserId),
                       Address = deal.Address,
                       Village = deal.Village,
                       State = deal.State,
                       District = deal.District,
                       Taluk = deal.Taluk,
                       DealUsers = (IsUserAdmin(authUserId, deal.DealTeams.Any(x => x.TeamId == new Guid()), deal.DealUsers) == true) ? deal.DealUsers.Select(u => new ViewUser
                       {
                           UserId = u.UserId,
                           Name = u.User.Name
                       }).ToList():null,
                       OrganizationId = deal.OrganizationId,
                       Organization = deal.Organization != null ? deal.Organization.OrganizationName : null,
                       Reason = deal.Reason,
                       CreatedBy = deal.User.Name,
                       DueDate = deal.DatePlanned1,
                       DealTeams = (IsUserAdmin(authUserId, deal.DealTeams.Any(x => x.TeamId == new Guid()), deal.DealUsers) == true) ? deal.DealTeams.Select(u => new ViewTeam
                       {
                           TeamId = u.TeamId,
                           TeamName = u.Team.Name
                       }).ToList():null,
                       BoardStatus = deal.IsClosed == true ? 2 : (deal.IsWon == true ? 1 : 0),
                       PhoneNumbers = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType.StartsWith("phone")).Select(x => new List<string>
                       {
                           x.CommunicationModeType == "phone_W" ? x.Work : x.CommunicationModeType == "phone_M" ? x.Mobile : x.CommunicationModeType == "phone_R" ? x.Residence : x.CommunicationModeType == "phone_H" ? x.WhatsApp : x.CommunicationModeType == "phone_O" ? x.Other : ""
                       }).FirstOrDefault(),
                        Emails = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType == "email").Select(x => new List<string>
                       {
                           x.CommunicationModeType == "email" ? x.Primary : "",
                       }).FirstOrDefault(),
                        Websites = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType == "web").Select(x => new List<string>
                       {
                           x.CommunicationModeType == "web" ? x.Primary : "",
                       }).FirstOrDefault(),
                        DealLables = (deal.DealLables == null || !deal.DealLables.Any()) ? null : deal.DealLables.Select(label => new DealLabelDto
                        {
                            Id = label.Id,
                            Name = label.Name
                        }).ToList(),
                        DealActivities = (deal.Activities == null || !deal.Activities.Any()) ? null : deal.Activities.Select(act => new ActivityDto
                        {
                            ActivityId = act.Id,
                            Title = act.Title,
                            Description = act.Description,
                            DueDate = act.DueDate,
                            DueTime = act.DueTime,
                            ActivityType = act.ActivityType != null ? act.ActivityType.Type : null,
                            Owner = act.User.Name,
                        }).ToList()
                   }).ToList();
					return new DynamicResponseType<PiplelineDisplayTypeResponse>
                    {
						StatusCode = 200,
						Message = "Pipeline deals fetch successfully!",
						TotalRecords = totalCount,
						Data = new PiplelineDisplayTypeResponse
						{
							KanbanDisplayType = deal,
                            Currency = currency
						}
					};
				}
				else
				{
					return new DynamicResponseType<PiplelineDisplayTypeResponse>
					{
						StatusCode = 400,
						Message = "Kindly put correct displayType",
						Data = null
					};
				}
			}
			catch (Exception ex)
			{
				// Every failure, including an invalid sort field or a null displayType, is
				// returned as a 400. The message comes from the inner exception when there is one.
				return new DynamicResponseType<PiplelineDisplayTypeResponse>
				{
					StatusCode = 400,
					Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message,
					Data = null
				};
			}
		}
        #region NewFunc
        public async Task<DynamicResponseType<PiplelineDisplayTypeResponse>> GetPipeline(
            PaginationFilter paginationFilter,
            Guid pipelineId,
            string displayType,
            string activityType,
            DealFilterBy? filter,
            string order,
            string sortBy,
            string searchBy = "",
            string searchQuery = "" // New parameter for search query
        )
        {
            try
            {
                var userClaimsResponse = _jwt.ExtractUserId();
                Guid authUserId = new Guid(userClaimsResponse);
                var extractService = new ExtractParentId(_context);
                var parentId = await extractService.GetParentIdAsync(authUserId);
                var getVisibilityLevel = new GetVisibilityLevel(_context);
                var visibility = await getVisibilityLevel.GetVisibilityAsync(authUserId, "Deals");
                var query = await ApplyDealVisibilityFilter(pipelineId, parentId, authUserId, visibility);

                var totalCount = 0;
                var totalActivityCount = 0;

                var parentPipeline = await _context.Pipelines
                    .AsNoTracking()
                    .AsSplitQuery()
                    .Where(p => p.Id == pipelineId)
                    .FirstOrDefaultAsync();
                if (parentPipeline == null)
                {
                    return new DynamicResponseType<PiplelineDisplayTypeResponse>
                    {
                        StatusCode = 404,
                        Message = "Pipeline not found!",
                    };
                }

                // The currency must be read from the owner of the requested pipeline before the
                // variable below is replaced by that pipeline's parent.
                var currency = await _context.User
                    .Where(x => x.Id == parentPipeline.UserId)
                    .Select(x => x.CurrencyType)
                    .FirstOrDefaultAsync();

                // From here on, the activity queries and PipelineId in the result use the parent
                // of the requested pipeline. The deal query built above still filters on the
                // requested id itself.
                parentPipeline = await _context.Pipelines
                    .AsNoTracking()
                    .AsSplitQuery()
                    .Where(p => p.Id == parentPipeline.ParentId)
                    .FirstOrDefaultAsync();

                // A null displayType or activityType throws here, and the catch below returns it
                // as a 400 carrying the exception message.
                if (displayType.ToLower() == "activity")
                {
                    IQueryable<Activity> activityQuery;
                    // Matching is case-insensitive through ToLower, and "over due" keeps its
                    // space. Every case keeps only activities on the pipeline's boards that the
                    // caller is assigned to. The named cases also fix the completion state, and
                    // the type-specific ones fix one ActivityTypeId or a set of three.
                    switch (activityType.ToLower())
                    {
                        case "upcoming":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId));
                            break;
                        case "over due":
                            // Overdue means not completed and due on a day strictly before the
                            // user's local today. Activities due later today are not overdue.
                            var today = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date; ;
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.DueDate.Date < today && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId));
                            break;
                        case "meeting":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002"));
                            break;
                        case "call":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001"));
                            break;
                        case "todo":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003"));
                            break;
                        case "meeting/call/todo":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == false && x.ActivityUsers.Any(au => au.UserId == authUserId) &&
                                (x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002")));
                            break;
                        case "completed meeting":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002"));
                            break;
                        case "completed call":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001"));
                            break;
                        case "completed todo":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) && x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003"));
                            break;
                        case "completed meeting/call/todo":
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.Completed == true && x.ActivityUsers.Any(au => au.UserId == authUserId) &&
                                (x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000003") || x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000001") ||
                                x.ActivityTypeId == new Guid("00000000-0000-0000-0000-000000000002")));
                            break;
                        // Any other value, empty included, returns both open and completed
                        // activities of every type.
                        default:
                            activityQuery = _context.Activities
                                .Include(x => x.ActivityUsers)
                                .Include(x => x.Users)
                                .Where(x => x.Deal.Board.PipelineId == parentPipeline.Id && x.ActivityUsers.Any(au => au.UserId == authUserId));
                            break;
                    }

                    if (filter != null)
                    {
                        // All period bounds start from the user's local date. The week runs Sunday
                        // to Saturday: on a Wednesday DayOfWeek is 3, so the week starts 3 days
                        // back and ends 6 days after that. The month ends on the day before the
                        // first of the next month, which is day 30 in a 30-day month.
                        var today = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date;
                        var localTodayStart = _timezoneHelper.GetClientLocalTime(_context, authUserId).Date;
                        // This is the last tick of the local day, so Today covers 00:00:00 through
                        // 23:59:59.9999999 inclusive.
                        var localTodayEnd = localTodayStart.AddDays(1).AddTicks(-1);
                        var startOfWeek = today.AddDays(-(int)today.DayOfWeek); // Assuming Sunday as the start of the week
                        var endOfWeek = startOfWeek.AddDays(6);
                        var startOfMonth = new DateTime(today.Year, today.Month, 1);
                        var endOfMonth = startOfMonth.AddMonths(1).AddDays(-1);
                        switch (filter)
                        {
                            case DealFilterBy.Today:
                                activityQuery = activityQuery.Where(d => d.DueDate >= localTodayStart && d.DueDate <= localTodayEnd);
                                break;
                            case DealFilterBy.Week:
                                activityQuery = activityQuery.Where(x => x.DueDate >= startOfWeek.Date && x.DueDate <= endOfWeek.Date);
                                break;
                            case DealFilterBy.Month:
                                activityQuery = activityQuery.Where(x => x.DueDate >= startOfMonth.Date && x.DueDate <= endOfMonth.Date);
                                break;
                            case DealFilterBy.Overall:
                                // Overall keeps activities due on or after the server's current
                                // date, not the user's local date.
                                activityQuery = activityQuery.Where(x => x.DueDate >= DateTime.Now.Date);
                                break;
                        }
                    }
                    // Counted after the type and period filters but before sorting and paging, so
                    // TotalRecords is the full filtered size rather than the size of the page.
                    totalActivityCount = activityQuery.Count();
                    // The included collections load through separate SQL queries instead of one
                    // joined query.
                    activityQuery = activityQuery.AsSplitQuery();
                    // Only the exact lowercase "asc" sorts ascending. Any other value, null
                    // included, sorts descending.
                    activityQuery = order == "asc" ? activityQuery.OrderBy($"{ValidateSortBy(sortBy)} ascending") : activityQuery.OrderBy($"{ValidateSortBy(sortBy)} descending");
                    // Page numbers start at 1. For example, page 3 with a page size of 20 skips 40
                    // rows and takes the next 20.
                    var activities = await activityQuery
                        .Skip((paginationFilter.PageNumber - 1) * (int)paginationFilter.PageSize)
                        .Take((int)paginationFilter.PageSize)
                        .ToListAsync();

                    return new DynamicResponseType<PiplelineDisplayTypeResponse>
                    {
                        StatusCode = 200,
                        Message = "Pipeline fetched successfully!",
                        TotalRecords = totalActivityCount,
                        Data = new PiplelineDisplayTypeResponse
                        {
                            ActivityDisplayType = activities.Select(x => new ActivityDisplayType
                            {
                                Title = x.Title,
                                ActivityId = x.Id,
                                Completed = x.Completed,
                                DealId = x.DealId,
                                PipelineId = parentPipeline.Id,
                                AssignedTo = x.ActivityUsers
                        .Select(x => new AssignedTo { Id = x.User.Id, Name = x.User.Name })
                        .ToList(),
                                BoardId = x.Deal.BoardId,
                                DealTitle = x.Deal.DealTitle,
                                DueTime = x.DueTime,
                                DueDate = x.DueDate,
                                RelatedTo = x.Deal.Contact.ContactName,
                                DealCurrency = x.Deal.IsoCurrencyCode
                            }).ToList(),
                            Currency = currency
                        }
                    };
                }
                else if (displayType.ToLower() == "kanban")
                {
                    // Apply search filters if search query is provided
                    if (!string.IsNullOrWhiteSpace(searchQuery))
                    {
                        // Search applies only to the kanban view, and it runs before counting, so
                        // TotalRecords reflects it. A null searchBy with a non-blank searchQuery
                        // throws, and the catch returns that as a 400.
                        switch (searchBy.ToLower())
                        {
                            case "title":
                                // This is matched in the database, so case sensitivity follows the
                                // database collation.
                                query = query.Where(d => d.DealTitle.Contains(searchQuery));
                                break;
                            case "expectedgrossvalue":
                                // Matching is exact equality. A value that does not parse as a
                                // decimal leaves the query unfiltered instead of returning
                                // nothing.
                                if (decimal.TryParse(searchQuery, out decimal expectedValue))
                                {
                                    query = query.Where(d => d.ExpectedGrossValue == expectedValue);
                                }
                                break;
                            default:
                                // No specific search, or unrecognized searchBy, return all results
                                break;
                        }
                    }

                    // Counted after visibility and search but before paging.
                    totalCount = query.Count();

                    // Newest deals come first, and paging works as for activities. WarningDays is
                    // the number of whole days since BoardDate by server date; a BoardDate 10 days
                    // ago gives 10. BoardStatus puts closed before won: a deal that is both closed
                    // and won gives 2, won only gives 1, and anything else gives 0. For phone
                    // numbers, only the first phone-type detail is used; its suffix picks the
                    // column, and an unknown suffix gives an empty string. Emails and websites
                    // hold at most the Primary value of the first matching detail. A contact with
                    // no matching detail gives null, and empty label or activity sets also come
                    // back as null rather than empty lists.
                    var deal = query
                        .OrderByDescending(d => d.DateCreated)
                        .Skip((paginationFilter.PageNumber - 1) * (int)paginationFilter.PageSize)
                        .Take((int)paginationFilter.PageSize)
                        .Select(deal => new ViewPipelineDealKanbanDto
                        {
                            DealId = deal.Id,
                            DealTitle = deal.DealTitle,
                            BoardId = deal.BoardId,
                            BoardName = deal.Board.Name,
                            ContactId = deal.ContactId,
                            ContactName = deal.Contact != null ? deal.Contact.ContactName : null,
                            WarningDays = (int)(DateTime.Now.Date - deal.BoardDate.Value.Date).TotalDays,
                            Index = deal.Index,
                            ExpectedGrossValue = deal.ExpectedGrossValue,
                            GrossValue = deal.GrossValue,
                            IsoCurrencyCode = deal.IsoCurrencyCode,
                            ExchangeRate = deal.ExchangeRate,
                            IsPin = deal.DealUsers.Any(u => u.UserId == authUserId),
                            Address = deal.Address,
                            Village = deal.Village,
                            State = deal.State,
                            District = deal.District,
                            Taluk = deal.Taluk,
                            DealUsers = (IsUserAdmin(authUserId, deal.DealTeams.Any(x => x.TeamId == new Guid()), deal.DealUsers) == true) ? deal.DealUsers.Select(u => new ViewUser
                            {
                                UserId = u.UserId,
                                Name = u.User.Name
                            }).ToList() : null,
                            OrganizationId = deal.OrganizationId,
                            Organization = deal.Organization != null ? deal.Organization.OrganizationName : null,
                            Reason = deal.Reason,
                            CreatedBy = deal.User.Name,
                            DueDate = deal.DatePlanned1,
                            DealTeams = (IsUserAdmin(authUserId, deal.DealTeams.Any(x => x.TeamId == new Guid()), deal.DealUsers) == true) ? deal.DealTeams.Select(u => new ViewTeam
                            {
                                TeamId = u.TeamId,
                                TeamName = u.Team.Name
                            }).ToList() : null,
                            BoardStatus = deal.IsClosed ? 2 : deal.IsWon ? 1 : 0,
                            PhoneNumbers = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType.StartsWith("phone")).Select(x => new List<string>
                            {
                                x.CommunicationModeType == "phone_W" ? x.Work : x.CommunicationModeType == "phone_M" ? x.Mobile : x.CommunicationModeType == "phone_R" ? x.Residence : x.CommunicationModeType == "phone_H" ? x.WhatsApp : x.CommunicationModeType == "phone_O" ? x.Other : ""
                            }).FirstOrDefault(),
                            Emails = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType == "email").Select(x => new List<string>
                            {
                                x.CommunicationModeType == "email" ? x.Primary : "",
                            }).FirstOrDefault(),
                            Websites = deal.Contact.CommunicationDetails.Where(x => x.CommunicationModeType == "web").Select(x => new List<string>
                            {
                                x.CommunicationModeType == "web" ? x.Primary : "",
                            }).FirstOrDefault(),
                            DealLables = deal.DealLables == null || !deal.DealLables.Any() ? null : deal.DealLables.Select(label => new DealLabelDto
                            {
                                Id = label.Id,
                                Name = label.Name
                            }).ToList(),
                            DealActivities = deal.Activities == null || !deal.Activities.Any() ? null : deal.Activities.Select(act => new ActivityDto
                            {
                                ActivityId = act.Id,
                                Title = act.Title,
                                Description = act.Description,
                                DueDate = act.DueDate,
                                DueTime = act.DueTime,
                                ActivityType = act.ActivityType != null ? act.ActivityType.Type : null,
                                Owner = act.User.Name,
                            }).ToList()
                        })
                        .ToList();

                    return new DynamicResponseType<PiplelineDisplayTypeResponse>
                    {
                        StatusCode = 200,
                        Message = "Pipeline deals fetch successfully!",
                        TotalRecords = totalCount,
                        Data = new PiplelineDisplayTypeResponse
                        {
                            KanbanDisplayType = deal,
                            Currency = currency
                        }
                    };
                }
                else
                {
                    return new DynamicResponseType<PiplelineDisplayTypeResponse>
                    {
                        StatusCode = 400,
                        Message = "Kindly put correct displayType",
                        Data = null
                    };
                }
            }
            catch (Exception ex)
            {
                // Every failure, including an invalid sort field, is returned as a 400. The
                // message comes from the inner exception when there is one.
                return new DynamicResponseType<PiplelineDisplayTypeResponse>
                {
                    StatusCode = 400,
                    Message = ex.InnerException == null ? ex.Message : ex.InnerException.Message,
                    Data = null
                };
            }
        }
        #endregion

        /// <summary>
        /// Walks each dot-separated segment of sortBy as a public instance property, ignoring case.
        /// It starts on Activity and moves to each property's type in turn, so only an existing
        /// property path reaches the dynamic OrderBy. For example, "Deal.DealTitle" resolves
        /// Activity.Deal and then its DealTitle. An unknown segment throws ArgumentException, which
        /// GetPipeline returns as a 400. The input string is returned unchanged.
        /// </summary>
        private static string ValidateSortBy(string sortBy)
        {
            // Null or blank input is returned as it is, without any check.
            if (string.IsNullOrWhiteSpace(sortBy))
            {
                return sortBy;
            }
            var type = typeof(Activity);
            foreach (var segment in sortBy.Split('.'))
            {
                var property = type.GetProperty(segment.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property == null)
                {
                    throw new ArgumentException("Invalid sort field.");
                }
                type = property.PropertyType;
            }
            return sortBy;
        }
