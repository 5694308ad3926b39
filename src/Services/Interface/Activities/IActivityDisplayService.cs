/*
 * Contract for the display service: one call that returns a page of activities for the display
 * table.
 */
using syreren.DTO;
using syreren.Utils.Enums;

namespace syreren.Services.Interface.Activities
{
    public interface IActivityDisplayService
    {
        Task<ActivityDisplayTypeResponse> GetAllActivitiesAsync(string role, string email,
            int pageNumber, int pageSize, string search, string order, string sortBy, ActivityFilter? filterBy);
    }
}
