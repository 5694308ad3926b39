// Pieces of ActivityRepo.cs kept out of the build (README: "Out of the build"):
// GenerateTableResponse is the table listing for another schema (Activity.IsCompleted,
// PaginationFilter.RowPerPage, ActivityPaginationHelper); the built copy is FetchAll (ActivityRepo.Table.cs).
// GetActivitiesByStatus is the status listing for another schema (about 17 missing members);
// the built copy is GetActivities (ActivityRepo.ByStatus.cs).

        // Generate response for the "table" display type
        private async Task<ActivityDisplayTypeResponse> GenerateTableResponse(
        string search,
        string order,
        string sortBy,
        ActivityFilter? filterBy,
        PaginationFilter paginationFilter)
        {
            string userIdRaw = jwt.ExtractUserId();
            Guid userId = Guid.Parse(userIdRaw);

            // dynamically get parentId
            var parentIdExtractor = new ExtractParentId(dbContext);
            var parentId = await parentIdExtractor.GetParentIdAsync(userId);

            // Step 1: Fetch Activities from db
            var activitiesQuery = dbContext.Activities
                .Where(a => a.IsCompleted == true)
                .Include(a => a.ActivityStatus)
                .Include(a => a.ActivityType)
                .ThenInclude(at => at.User)
                .Include(a => a.ActivityTasks)
                .AsNoTracking()
                .AsQueryable();

            // Step 2: Apply Search, Sorting, and filtering
            int totalRecords = await activitiesQuery.CountAsync(); // For Pagination

            // Apply Search logic
            activitiesQuery = ApplySearch(activitiesQuery, search);

            // Apply sorting logic
            activitiesQuery = ApplySorting(activitiesQuery, int.TryParse(sortBy, out var sortValue) ? sortValue : null);

            // Step 3: Apply Pagination

            int rowPerPage = paginationFilter.RowPerPage;
            paginationFilter.RowPerPage = 3;
            var PaginatedData = await ActivityPaginationHelper.Paginate(activitiesQuery, paginationFilter);
            // Format the requested response type
            return new ActivityDisplayTypeResponse
            {
                ResponseTable = PaginatedData,
            };
        }

        public async Task<DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>> GetActivitiesByStatus(PaginationFilter filter, Guid statusId, string? search, int? sortBy, ActivityFilter? filterBy)
        {
            string userIdRaw = jwt.ExtractUserId();
            Guid userId = Guid.Parse(userIdRaw);

            var parentIdExtractor = new ExtractParentId(dbContext);
            var parentId = await parentIdExtractor.GetParentIdAsync(userId);

            var activityStatus = dbContext.ActivityStatuses.Find(statusId);

            var activitiesQuery = dbContext.Activities
                .Where(a => a.UserId == parentId && a.ActivityStatusId == statusId)
                .Include(a => a.ActivityStatus)
                .Include(a => a.ActivityType)
                .ThenInclude(at => at.User)
                .Include(a => a.Deal)
                .ThenInclude(d => d.Board)
                .AsQueryable();

            // Filtering based on the date e.g: (Past week, two weeks, 1 month)
            if (filterBy.HasValue)
            {
                var currentDate = DateTime.UtcNow;
                var daysToSubtract = filterBy switch
                {
                    ActivityFilter.PastWeek => 7,
                    ActivityFilter.PastTwoWeeks => 14,
                    ActivityFilter.PastOneMonth => 30,
                    _ => 0,
                };

                var startDate = currentDate.AddDays(-daysToSubtract);
                activitiesQuery = activitiesQuery.Where(a => a.Date >= startDate && a.Date <= currentDate);
            }

            if (!string.IsNullOrWhiteSpace(search))
            {
                activitiesQuery = activitiesQuery.Where(a => a.Name.ToLower().Contains(search.ToLower()));
            }

            if (sortBy.HasValue)
            {
                switch (sortBy)
                {
                    case 1:
                        activitiesQuery = activitiesQuery.OrderBy(a => a.Name);
                        break;
                    case 2:
                        activitiesQuery = activitiesQuery.OrderByDescending(a => a.Name);
                        break;
                }
            }

            var responseActivities = await ActivityPaginationHelper.Paginate(activitiesQuery.Select(s => new ActivitiesStatusDto
            {
                AssignedTo = new AssignedTo
                {
                    EmailAddress = s.User.EmailAddress,
                    FirstName = s.User.FirstName,
                    LastName = s.User.LastName,
                    UserId = s.User.Id
                },
                Date = s.Date,
                Description = s.Description,
                Id = s.Id,
                IsCompleted = s.IsCompleted,
                Name = s.Name,
                Slug = s.Slug,
                ActivityStatus = new ActivityStatusType
                {
                    Id = s.ActivityStatus.Id,
                    Name = s.ActivityStatus.Name,
                    Slug = s.ActivityStatus.Slug,
                    IsDefault = s.ActivityStatus.IsDefault,
                    Color = s.ActivityStatus.Color,
                    StatusType = s.ActivityStatus.StatusType,
                    Order = s.ActivityStatus.Order
                },
                ActivityType = new ActivityTypeColor
                {
                    Id = s.ActivityType.Id,
                    Name = s.ActivityType.Name,
                    Slug = s.ActivityType.Slug,
                    Color = s.ActivityType.Color
                },
                Deal = s.Deal == null ? null : new LastDealWhileActivityDto
                {
                    DealExpectedCloseDate = s.Deal.ExpectedCloseDate,
                    DealClosedCloseDate = s.Deal.ClosedDate,
                    DealAmount = s.Deal.Value,
                    Id = s.Deal.Id
                },
                CreatedAt = s.CreatedAt,
                UpdatedAt = s.UpdatedAt,
                Task = s.ActivityTasks.Select(t => new ActivityTaskDto
                {
                    Id = t.Id,
                    Name = t.Name,
                    LookUp = t.LookUp,
                    taskMasterId = t.TaskMasterId,
                    DependTaskId = t.DependTaskId,
                    CreatedAt = t.CreatedAt,
                    UpdatedAt = t.UpdatedAt

                }).OrderByDescending(t => t.CreatedAt).FirstOrDefault(),
            }), filter);

            var responseData = new DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>()
            {
                StatusCode = StatusCodes.Status200OK,
                Message = "Activities Fetched Successfully",
                Data = responseActivities
            };

            return responseData;
        }
