/*
 * Reads sales activities for the signed-in user's account, filtering the queries shown here by the
 * parent id that ExtractParentId resolves from the user id in the token. GetActivityById loads one
 * activity with its deal and board, owner, assigned users, teams with their members, status, type
 * and tasks. It then moves that activity's dates into the timezone carried in the token.
 * GetActivities checks the requested display type and either builds per-status counts for a grid
 * or hands the table view to FetchAll with the paging, search, filter and sort inputs. The private
 * helpers build the shared activity query, narrow it by team or personal visibility, and add name
 * search and name sorting.
 */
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
    public partial class ActivityRepo : IActivitiesRepo
    {
        private readonly DatabaseContext dbContext;
        /// <summary>
        /// Supplies the user id, timezone and date and time formats read from the caller's token,
        /// and each public method reads the user id through it.
        /// </summary>
        private readonly IJwtToken jwt;

        private readonly IActivityLogsRepo activityLogsRepo;
        private readonly IDealLogRepo dealLogRepo;
        private readonly IContactRepo contactRepo;
        private readonly IOrganizationRepo organizationRepo;
        private readonly ITimezoneHelper timezoneHelper;

        // The other pieces reach the same dependencies under these names.
        private DatabaseContext _context => dbContext;
        private DatabaseContext context => dbContext;
        private IJwtToken _jwtToken => jwt;
        private IJwtToken claimsHelper => jwt;
        private ITimezoneHelper _timezoneHelper => timezoneHelper;
        private ITimezoneHelper timeZoneConvertor => timezoneHelper;
        private IActivityLogsRepo _activityLogsRepo => activityLogsRepo;
        private IDealLogRepo _dealLogRepo => dealLogRepo;
        private IContactRepo _contactRepo => contactRepo;
        private IOrganizationRepo _organizationRepo => organizationRepo;

        // The table listing under the name IActivitiesRepo gives it (ActivityDisplayService).
        public Task<ActivityDisplayTypeResponse> GetAllActivitiesAsync(PaginationFilter paginationFilter, string? search, string? order, string? sortBy, ActivityFilter? filterBy) =>
            FetchAll(paginationFilter, jwt.ExtractUserId(), search, filterBy, sortBy, order);

        /// <summary>
        /// Stores each injected dependency in its read-only field; the alias properties above read
        /// these same fields, so they are set once here and never replaced.
        /// </summary>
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

                Guid userId = jwt.ExtractUserId();

                var parentIdExtractor = new ExtractParentId(dbContext);
                // Activities are matched on the parent id returned here, not on the caller's own
                // id, so two users resolving to the same parent see the same records.
                var parentId = await parentIdExtractor.GetParentIdAsync(userId);

                // AsSplitQuery sends one SQL query per included collection instead of one large
                // join, which avoids repeating rows across the several collection includes.
                // SingleOrDefaultAsync returns null when no activity has this id under this
                // parent.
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

                // A missing id and an id stored under a different parent both end here with the
                // same 404 reply.
                if (activity == null)
                {
                    return new ResponseType
                    {
                        StatusCode = 404,
                        Message = "Activity Not Found!",
                    };
                };

                // The query is untracked, so these conversions change only the returned object and
                // are not written back to the database.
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
            // Created before the try so that the validation reply, the success path and the catch
            // block all fill the same object.
            var response = new DynamicResponseType<ActivityDisplayTypeResponse>();

            try
            {
                // The comparison is case-sensitive, so "Grid" or "TABLE" get the 409 reply; after
                // this check the switch below always matches one of its two cases.
                if (displayType != "grid" && displayType != "table")
                {
                    response.StatusCode = 409;
                    response.Message = "The provided display type is invalid! Please ensure that you are using either 'grid' or 'table' display type.";
                    return response;
                }

                Guid userId = jwt.ExtractUserId();

                // dynamically get parentId
                var parentIdExtractor = new ExtractParentId(dbContext);
                // Grid counts use this parent id, while the table branch passes the caller's own
                // userId to FetchAll.
                var parentId = await parentIdExtractor.GetParentIdAsync(userId);

                switch (displayType)
                {
                    case "grid":
                        response.Data = await GenerateGridResponse(parentId);
                        break;
                    case "table":
                        response.Data = await FetchAll(paginationFilter, userId, search, filterBy, sortBy, order);
                        break;
                }

                // Reached only after one branch has set Data, so a 200 reply carries either the
                // grid or the table payload.
                response.StatusCode = 200;
                response.Message = "Activities fetched successfully!";
                return response;
            }
            catch (System.Exception ex)
            {
                response.StatusCode = 500;
                // Prefers the inner exception's message when there is one, and otherwise uses the
                // outer message.
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }


        // ------- Helpers -------

        // Get all activities
        private IQueryable<Activity> GetAllActivities(Guid parentId)
        {
            // Builds the query for every activity stored under the parent account, with the same
            // related data as GetActivityById and no visibility narrowing; the timezone read here
            // is used for the date conversion below.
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

            // ToList runs the query immediately and loads all of the parent account's activities,
            // and the dates are then converted on those loaded entities.
            var tempQuery = activitiesQuery.ToList();

            tempQuery.ForEach(x =>
            {
                x.Date = timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                x.CreatedAt = timezoneHelper.ConvertToLocalTime(x.CreatedAt, userTimezone);
                x.UpdatedAt = timezoneHelper.ConvertToLocalTime(x.UpdatedAt, userTimezone);
            });

            // The query itself is returned, so callers can still add filters, paging or sorting
            // before it runs.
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
                // Team ids are loaded into memory first so the Contains test below can be sent to
                // the database as a list of values. A user in no team gets an empty list, and then
                // only activities the user is assigned to pass.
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
                // The base query already requires UserId to equal parentId, so the second test
                // adds rows only when authUserId is itself the parent id; for anyone else only
                // assigned activities pass.
                activitiesQuery = activitiesQuery
                .Where(a =>
                        a.ActivityUsers.Any(au => au.UserId == authUserId) || a.UserId == authUserId
                        );
            }

            // Runs the filtered query once and converts the dates on the loaded entities, as
            // GetAllActivities does.
            var tempQuery = activitiesQuery.ToList();

            tempQuery.ForEach(x =>
            {
                x.Date = timezoneHelper.ConvertToLocalTime(x.Date, userTimezone);
                x.CreatedAt = timezoneHelper.ConvertToLocalTime(x.CreatedAt, userTimezone);
                x.UpdatedAt = timezoneHelper.ConvertToLocalTime(x.UpdatedAt, userTimezone);
            });

            // Returns the composable query rather than the loaded list.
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

            // Grid rows come out with the virtual "Without Status" entry first, then every status
            // whose type is not InComplete, then the InComplete ones, each group sorted by name.
            // For example, with Won and Done of another type and Call of type InComplete, the
            // order is Without Status, Done, Won, Call. Real counts come from each status's loaded
            // Activities collection, and the virtual one from the activities under this parent
            // whose status id is null.
            return new ActivityDisplayTypeResponse
            {
                ResponseGrid = statusLists
            };
        }

        // Helpers
        // Search
        private IQueryable<Activity> ApplySearch(IQueryable<Activity> activitiesQuery, string? search)
        {
            // check for null and whitespace
            if (string.IsNullOrWhiteSpace(search))
            {
                // Null, empty or whitespace-only text leaves the query unchanged rather than
                // matching nothing.
                return activitiesQuery;
            }
            // lower the search text
            search = search.ToLower();

            // Both sides are lowercased, so the match ignores case: "CALL" matches an activity
            // named "Follow-up call". Activities with a null or empty name are excluded whenever a
            // search term is given.
            return activitiesQuery.Where(a => !string.IsNullOrEmpty(a.Name) && a.Name.ToLower().Contains(search));
        }
        // Sort activities by name in ascending or descending order
        private IQueryable<Activity> ApplySorting(IQueryable<Activity> activitiesQuery, int? sortBy)
        {
            if (!sortBy.HasValue)
            {
                // With no sort value, the query keeps whatever order it already has.
                return activitiesQuery;
            }

            // A value of 1 sorts by name ascending and 2 sorts descending; any other number, such
            // as 0 or 3, leaves the query as it is.
            return sortBy switch
            {
                1 => activitiesQuery.OrderBy(a => a.Name),
                2 => activitiesQuery.OrderByDescending(a => a.Name),
                _ => activitiesQuery,
            };
        }
    }
}
