/*
 * Serves deal analytics under module-analytics/deal to authenticated callers. Every route is a
 * POST whose JSON body is bound to a ModuleAnalyticsFilter and passed unchanged to one method of
 * the injected deal analytics repository. The response uses the status code carried by the
 * returned ResponseType, and that whole ResponseType is the response body. The controller holds no
 * state besides the repository reference, so the actions are independent and can be called in any
 * order.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    /// <summary>
    /// [Authorize] on the class covers every action below, so unauthenticated requests are turned
    /// away before any repository call.
    /// </summary>
    [ApiController]
    [Route("module-analytics/deal")]
    [Authorize]
    // Controller
    public class DealAnalyticsController : ControllerBase
    {
        // Fields
        private readonly IDealAnalyticsRepo _dealAnalyticsRepo;

        // Constructor
        public DealAnalyticsController(IDealAnalyticsRepo _dealAnalyticsRepo)
        {
            this._dealAnalyticsRepo = _dealAnalyticsRepo;
        }

        //Routes
        [HttpPost("deals-activities-count")]
        public async Task<Object> GetDealsActivitiesCount([FromBody] ModuleAnalyticsFilter filter)
        {
            // Because the class carries [ApiController], a body that fails model binding or
            // validation gets an automatic 400 response and this line is never reached.
            var res = await _dealAnalyticsRepo.GetDealsActivtiesCount(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("revenue-by-users")]
        public async Task<Object> GetRevenueByUsers([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetRevenueByUsers(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("recent-activities")]
        public async Task<Object> GetRecentActivities([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetRecentActivities(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("deals-by-stages")]
        public async Task<Object> GetDealsByStages([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetDealsByStages(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The engaged-users route is served by GetUsersEngagedDeals; the URL segment and the
        /// method name differ, so trace this endpoint by its route.
        /// </summary>
        [HttpPost("engaged-users")]
        public async Task<Object> GetUsersEngagedDeals([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetUsersEngagedDeals(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("stages-wise-value")]
        public async Task<Object> GetStageWisePipelineValue([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetStageWisePipelineValue(filter);
            return StatusCode(res.StatusCode, res);
        }
        [HttpPost("deals-by-pipelines")]
        public async Task<Object> GetDealsByPipelines([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _dealAnalyticsRepo.GetDealsByPipelines(filter);
            return StatusCode(res.StatusCode, res);
        }
    }
}
