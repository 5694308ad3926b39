/*
 * Serves organization analytics under module-analytics/organization to authenticated callers. Each
 * POST binds a ModuleAnalyticsFilter from the JSON body and forwards it to one method of the
 * injected organization analytics repository. It then responds with the returned ResponseType at
 * that result's status code.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    [ApiController]
    [Route("module-analytics/organization")]
    [Authorize]
    public class OrganizationAnalyticsController : ControllerBase
    {
        //Fields
        private readonly IOrganizationAnalyticsRepo _organizationAnalyticsRepo;

        //Constructor
        public OrganizationAnalyticsController(IOrganizationAnalyticsRepo _organizationAnalyticsRepo)
        {
            // The parameter shadows the field of the same name, so the this. qualifier is what
            // makes the assignment reach the field.
            this._organizationAnalyticsRepo = _organizationAnalyticsRepo;
        }

        //Routes
        [HttpPost("organizations-count")]
        public async Task<Object> GetOrganizationsCount([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _organizationAnalyticsRepo.GetOrganizationsCount(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("recent-organizations")]
        public async Task<Object> GetRecentCreatedOrganizations([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _organizationAnalyticsRepo.GetRecentCreatedOrganizations(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The organization-analysis route is handled by the action GetDealsOrganization, which
        /// calls GetOrganizationAnalysis; trace this endpoint by its route and the repository call.
        /// </summary>
        [HttpPost("organization-analysis")]
        public async Task<Object> GetDealsOrganization([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _organizationAnalyticsRepo.GetOrganizationAnalysis(filter);
            return StatusCode(res.StatusCode, res);
        }

    }
}
