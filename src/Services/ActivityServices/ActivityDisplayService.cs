/*
 * Service-layer entry point for the activity display listing. It builds a PaginationFilter from
 * the page number and size and passes it to the repository, along with search, order, sort and
 * filter.
 */
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using syreren.Services.Interface.Activities;
using syreren.Utils.Enums;

namespace syreren.Services.ActivityServices
{
    public class ActivityDisplayService : IActivityDisplayService
    {
        private readonly IActivitiesRepo _activityRepo;

        public ActivityDisplayService(IActivitiesRepo activityRepo)
        {
            // A missing repository fails here at construction rather than later on the first call.
            _activityRepo = activityRepo ?? throw new ArgumentNullException(nameof(activityRepo));
        }

        public Task<ActivityDisplayTypeResponse> GetAllActivitiesAsync(string role, string email, int pageNumber, int pageSize,
            string search, string order, string sortBy, ActivityFilter? filterBy)
        {
            
            var paginationFilter = new PaginationFilter(pageNumber, pageSize);
            return _activityRepo.GetAllActivitiesAsync(paginationFilter, search, order, sortBy, filterBy);
        }
    }
}
