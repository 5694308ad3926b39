/*
 * Serves pipeline analytics under module-analytics/pipeline to authenticated callers. Each of the
 * eight POST actions binds a ModuleAnalyticsFilter from the JSON body and passes it to the
 * matching method of the injected pipeline analytics repository. It answers with the returned
 * ResponseType, using that result's status code. The actions share only the read-only repository
 * reference, so none depends on another being called first.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    [ApiController]
    [Route("module-analytics/pipeline")]
    [Authorize]
    public class PipelineAnalyticsController : ControllerBase
    {
        //Fields
        private readonly IPipelineAnalyticsRepo _pipelineAnalyticsRepo;

        //Constructor
        public PipelineAnalyticsController(IPipelineAnalyticsRepo _pipelineAnalyticsRepo)
        {
            // The constructor parameter has the same name as the field, so this. is required.
            // Without it the parameter would be assigned to itself and the field would stay null.
            this._pipelineAnalyticsRepo = _pipelineAnalyticsRepo;
        }

        //Routes
        [HttpPost("pipelines-with-dealscount")]
        public async Task<Object> GetPipelinesWithDealsCount([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetPipelinesWithDealsCount(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The route is pipelines-without-deals, while the repository method it calls is the
        /// singular GetPipelinesWithoutDeal.
        /// </summary>
        [HttpPost("pipelines-without-deals")]
        public async Task<Object> GetPipelinesWithoutDeals([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetPipelinesWithoutDeal(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The top5 routes differ only in which repository method they call; how many pipelines
        /// come back and how they are ranked is decided there, not in this controller.
        /// </summary>
        [HttpPost("top5-pipelines-by-won-deals")]
        public async Task<Object> GetTop5PipelinesByWonDeals([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetTop5PipelinesByWonDeals(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("top5-pipelines-by-lost-deals")]
        public async Task<Object> GetTop5PipelinesByLostDeals([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetTop5PipelinesByLostDeals(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The segment is matched exactly as written, spelling included, so changing it changes the
        /// URL that clients must call.
        /// </summary>
        [HttpPost("top5-pipelines-with-highest-reveue")]
        public async Task<Object> GetTop5PipelinesWithHighestRevenue([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetTop5PipelinesWithHighestRevenue(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("pipelines-connected-with-users-teams")]
        public async Task<Object> GetPipelinesConnectedWithUsersTeams([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetPipelinesConnectedWithUsersTeams(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("pipeline-values")]
        public async Task<Object> GetPipelineValues([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetPipelineValues(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("pipeline-overview")]
        public async Task<Object> GetPipelineOverview([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _pipelineAnalyticsRepo.GetPipelineOverview(filter);
            return StatusCode(res.StatusCode, res);
        }
    }
}
