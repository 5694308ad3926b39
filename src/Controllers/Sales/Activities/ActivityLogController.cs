/*
 * Serves the log entries of one activity. The GET action passes the route's activityId to the
 * injected logs repository and replies with that repository's status code, using the response
 * object as the body.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Activities
{
    [Route("activity/log")]
    [ApiController]
    [Authorize]
    public class ActivityLogController(IActivityLogsRepo activityLogsRepo) : ControllerBase
    {
        private IActivityLogsRepo _logsRepo = activityLogsRepo;


        [HttpGet("{activityId}")]
        public async Task<dynamic> GetLogs(
            [FromRoute] Guid activityId
        )
        {
            var response = await _logsRepo.GetLogs(activityId);
            return StatusCode(response.StatusCode, response);
        }
    }
}
