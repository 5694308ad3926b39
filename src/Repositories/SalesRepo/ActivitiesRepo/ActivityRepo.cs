using syreren.Breadcrum;
using syreren.Configurations;
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Models;
using syreren.Repositories.GlobalModulesRepo.ListRepo;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Utils.Enums;
using syreren.Utils.Extensions;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public class ActivityRepo : IActivitiesRepo
    {
        private readonly DatabaseContext dbContext;
        private readonly IJwtToken jwt;

        private readonly IActivityLogsRepo activityLogsRepo;
        private readonly IDealLogRepo dealLogRepo;
        private readonly IContactRepo contactRepo;
        private readonly IOrganizationRepo organizationRepo;
        private readonly ITimezoneHelper timezoneHelper;

        public ActivityRepo(
                DatabaseContext _dbContext,
                IJwtToken _jwt,
                IActivityLogsRepo _activityLogsRepo,
                IDealLogRepo _dealLogRepo,
                IContactRepo _contactRepo,
                IOrganizationRepo _organizationRepo,
                ITimezoneHelper _timezoneHelper
            )
        {
            dbContext = _dbContext;
            jwt = _jwt;
            activityLogsRepo = _activityLogsRepo;
            dealLogRepo = _dealLogRepo;
            contactRepo = _contactRepo;
            organizationRepo = _organizationRepo;
            timezoneHelper = _timezoneHelper;
        }

        // Get a single activity by id
        public async Task<ResponseType> GetActivityById(Guid activityId)
        {
            try
            {
                string userTimezone = jwt.ExtractTimezone();
                string dateFormat = jwt.ExtractDateFormat();
                string timeFormat = jwt.ExtractTimeFormat();

                Guid userId = Guid.Parse(jwt.ExtractUserId().ToString());

                var parentIdExtractor = new ExtractParentId(dbContext);
                var parentId = await parentIdExtractor.GetParentIdAsync(userId);

                var activity = await dbContext.Activities
                    .Where(a => a.Id == activityId && a.UserId == parentId)
                    .Include(a => a.Deal)
                    .ThenInclude(d => d.Board)

                    .Include(a => a.User)

                    // Include ActivityUsers relationships without filtering by userId
                    .Include(a => a.ActivityUsers)
                    .ThenInclude(au => au.User)

                    // Include ActivityTeams relationships
                    .Include(a => a.ActivityTeams)
                    .ThenInclude(at => at.Team)
                    .ThenInclude(t => t.UserTeams)

                    // Include other necessary data
                    .Include(a => a.ActivityStatus)
                    .Include(a => a.ActivityType)
                    .Include(a => a.ActivityTasks)
                    .AsSplitQuery()
                    .AsNoTracking()
                    .SingleOrDefaultAsync();

                if (activity == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Activity Not Found!",
                    };
                };

                activity.Date = timezoneHelper.ConvertToLocalTime(activity.Date, userTimezone);
                activity.CreatedAt = timezoneHelper.ConvertToLocalTime(activity.CreatedAt, userTimezone);
                activity.UpdatedAt = timezoneHelper.ConvertToLocalTime(activity.UpdatedAt, userTimezone);

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Activity Fetched!",
                    Data = activity
                };
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        // Get activities in the requested display type ("grid" or "table")
        public async Task<DynamicResponseType<ActivityDisplayTypeResponse>> GetActivities(
        string search,
        string order,
        string sortBy,
        ActivityFilter? filterBy,
        PaginationFilter paginationFilter,
        string displayType)
        {
            var response = new DynamicResponseType<ActivityDisplayTypeResponse>();

            try
            {
                if (displayType != "grid" && displayType != "table")
                {
                    response.StatusCode = 409;
                    response.Message = "The provided display type is invalid! Please ensure that you are using either 'grid' or 'table' display type.";
                    return response;
                }

                Guid userId = Guid.Parse(jwt.ExtractUserId().ToString());

                // dynamically get parentId
                var parentIdExtractor = new ExtractParentId(dbContext);
                var parentId = await parentIdExtractor.GetParentIdAsync(userId);

                switch (displayType)
                {
                    case "grid":
                        response.Data = await GenerateGridResponse(parentId);
                        break;
                    case "table":
                        response.Data = await GenerateTableResponse(search, order, sortBy, filterBy, paginationFilter);
                        break;
                }

                response.StatusCode = 200;
                response.Message = "Activities fetched successfully!";
                return response;
            }
            catch (System.Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        // ------- Helpers -------

        // Get all activities
        private IQueryable<Activity> GetAllActivities(Guid parentId)
        {
            string userTimezone = jwt.ExtractTimezone();
            string dateFormat = jwt.ExtractDateFormat();
            string timeFormat = jwt.ExtractTimeFormat();

            // Build query without userId filter first
            IQueryable<Activity> activitiesQuery = dbContext.Activities
                .AsNoTracking()
                .Where(a => a.UserId == parentId)
                .Include(a => a.ActivityStatus)
                .Include(a => a.ActivityType)
                .Include(a => a.ActivityTasks)

                // Include all activity users without filtering
                .Include(a => a.ActivityUsers)
                .ThenInclude(au => au.User)

                // Include teams relationships - these still need to be accessible for visibility checks
                .Include(a => a.ActivityTeams)
                .ThenInclude(at => at.Team)
                .ThenInclude(t => t.UserTeams)

                .Include(a => a.Deal)
                .ThenInclude(d => d.Board)
                .Include(a => a.User)
                .AsSplitQuery()
                .AsQueryable();

            var tempQuery = activitiesQuery.ToList();

            tempQuery.ForEach(x =>
            {
                x.Date = timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                x.CreatedAt = timezoneHelper.ConvertToLocalTime(x.CreatedAt, userTimezone);
                x.UpdatedAt = timezoneHelper.ConvertToLocalTime(x.UpdatedAt, userTimezone);
            });

            return activitiesQuery;
        }

        // Build common query with visibility
        private async Task<IQueryable<Activity>> GetActivitiesForTeamsOrSelf(Guid parentId, Guid authUserId, Utils.Enums.RoleEnums.VisibilityLevel visibility)
        {
            string userTimezone = jwt.ExtractTimezone();
            string dateFormat = jwt.ExtractDateFormat();
            string timeFormat = jwt.ExtractTimeFormat();

            // Get Activities without userId filter
            IQueryable<Activity> activitiesQuery = dbContext.Activities
                .Where(a => a.UserId == parentId)
                .Include(a => a.ActivityStatus)
                .Include(a => a.ActivityType)
                .Include(a => a.ActivityTasks)

                // Include all activity users without filtering
                .Include(a => a.ActivityUsers)
                .ThenInclude(au => au.User)

                // Include teams relationships - these still need to be accessible for visibility checks
                .Include(a => a.ActivityTeams)
                .ThenInclude(at => at.Team)
                .ThenInclude(t => t.UserTeams)

                .Include(a => a.Deal)
                .ThenInclude(d => d.Board)
                .Include(a => a.User)
                .AsSplitQuery()
                .AsNoTracking()
                .AsQueryable();

            // Visibility filter to get activities based on the team or self
            if (visibility == Utils.Enums.RoleEnums.VisibilityLevel.Team)
            {
                var TeamIds = await dbContext.UserTeams
                        .Where(x => x.UserId == authUserId)
                        .Select(x => x.TeamId)
                        .ToListAsync();

                activitiesQuery = activitiesQuery
                    .Where(a =>
                            a.ActivityTeams.Any(at => TeamIds.Contains(at.TeamId)) ||
                            a.ActivityUsers.Any(au => au.UserId == authUserId)
                    );
            }
            else
            {
                activitiesQuery = activitiesQuery
                .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId) || a.UserId == authUserId
                        );
            }

            var tempQuery = activitiesQuery.ToList();

            tempQuery.ForEach(x =>
            {
                x.Date = timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                x.CreatedAt = timezoneHelper.ConvertToLocalTime(x.CreatedAt, userTimezone);
                x.UpdatedAt = timezoneHelper.ConvertToLocalTime(x.UpdatedAt, userTimezone);
            });

            return activitiesQuery;
        }

        // Generate response for the "grid" display type
        private async Task<ActivityDisplayTypeResponse> GenerateGridResponse(Guid parentId)
        {
            // For grid, fetch all statuses from db
            var allStatuses = await dbContext.ActivityStatuses
                .Include(a => a.Activities)
                .AsNoTracking()
                .Where(a => a.UserId == parentId)
                .ToListAsync();

            // Add the "Without Status" as a virtual status with an empty GUID.
            allStatuses.Add(new ActivityStatus
            {
                Id = Guid.Empty, // Use constant for "Empty" GUID
                Name = "Without Status",
                Color = "#949CAF",
                Activities = new List<Activity>()
            });

            // Fetch activities without a status
            var activitiesWithoutStatus = await dbContext.Activities
                .Where(a => a.UserId == parentId && a.ActivityStatusId == null)
                .ToListAsync();

            // Get statuses (include "Without Status") and order them by count
            var statusLists = allStatuses
                .Select(x => new
                {
                    x.Id,
                    x.Name,
                    x.Color,
                    x.StatusType,
                    Count = x.Id == Guid.Empty ? activitiesWithoutStatus.Count() : x.Activities.Count()
                })
                .OrderBy(a => a.Name == "Without Status" ? 0 : a.StatusType == ActivityStatusType.InComplete ? 2 : 1)
                .ThenByDescending(a => a.StatusType != ActivityStatusType.InComplete ? 1 : 0)
                .ThenBy(a => a.Name)
                .ToList();

            return new ActivityDisplayTypeResponse
            {
                ResponseGrid = statusLists
            };
        }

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

        // Helpers
        // Search
        private IQueryable<Activity> ApplySearch(IQueryable<Activity> activitiesQuery, string? search)
        {
            // check for null and whitespace
            if (string.IsNullOrWhiteSpace(search))
            {
                return activitiesQuery;
            }
            // lower the search text
            search = search.ToLower();

            return activitiesQuery.Where(a => !string.IsNullOrEmpty(a.Name) && a.Name.ToLower().Contains(search));
        }
        // Sort activities by name in ascending or descending order
        private IQueryable<Activity> ApplySorting(IQueryable<Activity> activitiesQuery, int? sortBy)
        {
            if (!sortBy.HasValue)
            {
                return activitiesQuery;
            }

            return sortBy switch
            {
                1 => activitiesQuery.OrderBy(a => a.Name),
                2 => activitiesQuery.OrderByDescending(a => a.Name),
                _ => activitiesQuery,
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
    }
}
