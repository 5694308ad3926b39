/*
 * Manages the tasks of an activity through the injected task repository. Each action passes on its
 * route, query or body input and returns the repository's status code, with the response object as
 * the body.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Activities
{
    [Route("activity/task")]
    [ApiController]
    [Authorize]
    public class ActivityTaskController(IActivityTaskRepo activityTaskRepo) : ControllerBase
    {
        private IActivityTaskRepo _taskRepo = activityTaskRepo;

        [HttpPost]
        public async Task<dynamic> AddTask(
            [FromBody]
            CreateActivityTaskDto dto
        )
        {
            var response = await _taskRepo.AddTask(dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Editing reuses the create DTO, so one body shape serves both actions, and the route Id
        /// picks the task.
        /// </summary>
        [HttpPut("{Id}")]
        public async Task<dynamic> EditTask(
            [FromRoute] Guid Id,
            [FromBody]
            CreateActivityTaskDto dto
        )
        {
            var response = await _taskRepo.UpdateTask(Id, dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// The repository takes search and sortBy before the pagination filter, which is a
        /// different order from the notes listing. If either side changes, the arguments must still
        /// match by position.
        /// </summary>
        [HttpGet("{activityId}")]
        public async Task<dynamic> GetTasks(
            [FromRoute] Guid activityId,
            [FromQuery] PaginationFilter paginationFilter,
            string? search,
            int? sortBy
        )
        {
            var response = await _taskRepo.GetTasks(activityId, search, sortBy, paginationFilter);
            return StatusCode(response.StatusCode, response);
        }

        [HttpDelete("{Id}")]
        public async Task<dynamic> DeleteTask(
            [FromRoute] Guid Id
        )
        {
            var response = await _taskRepo.DeleteTask(Id);
            return StatusCode(response.StatusCode, response);
        }
    }
}
