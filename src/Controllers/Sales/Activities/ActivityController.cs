/*
 * Sends activity create, update and delete requests, status changes, filtered listings and two
 * parameterless lookups to the injected activities repository. Most actions pass their bound
 * arguments on unchanged and reply with StatusCode(response.StatusCode, response), so the
 * repository's own status code becomes the HTTP status. GetActivity is the exception, because it
 * returns the typed response object itself. The general listing and the status listing call two
 * different GetActivities overloads, which are told apart by their argument lists.
 */
using syreren.DTO;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Activities
{
    [ApiController]
    [Route("activity")]
    [Authorize]
    public class ActivityController(IActivitiesRepo repo) : ControllerBase
    {
        private readonly IActivitiesRepo _repo = repo;

        /// <summary>
        /// Because the object is returned directly and not through StatusCode, ASP.NET Core answers
        /// 200 even when the response carries another StatusCode. displayType falls back to "grid"
        /// when the query leaves it out.
        /// </summary>
        [HttpGet]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(DynamicResponseType<ActivityDisplayTypeResponse>), StatusCodes.Status200OK)]
        [ProducesResponseType(typeof(DynamicResponseType<>), StatusCodes.Status404NotFound)]
        [ProducesResponseType(typeof(DynamicResponseType<>), StatusCodes.Status404NotFound)]

        [ProducesResponseType(typeof(DynamicResponseType<>), StatusCodes.Status404NotFound)]

        public async Task<DynamicResponseType<ActivityDisplayTypeResponse>> GetActivity(
            [FromQuery] PaginationFilter paginationFilter,
            string? Search,
            string? order,
            string? sortBy,
            Utils.Enums.ActivityFilter? FilterBy,
            string displayType = "grid"
            )
        {
            var response = await _repo.GetActivities(Search, order, sortBy, FilterBy, paginationFilter, displayType);
            return response;
        }

        [HttpGet("get-activities/{activityId}")]
        public async Task<dynamic> GetActivitiesById(Guid activityId)
        {
            var response = await _repo.GetActivityById(activityId);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// statusId matches the route segment and binds from the path, while filter, search, sortBy
        /// and filterBy come from the query. Here sortBy is an int, unlike the string sortBy of the
        /// general listing.
        /// </summary>
        [HttpGet("get-activities-by-status/{statusId}")]
        public async Task<dynamic> GetActivitiesByStatus(
            [FromQuery] PaginationFilter filter,
            Guid statusId,
            string? search,
            int? sortBy,
            Utils.Enums.ActivityFilter? filterBy
        )
        {
            var response = await _repo.GetActivities(filter, search, filterBy, statusId, sortBy);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Under [ApiController] the complex DTO is treated as a JSON request body.
        /// </summary>
        [HttpPost]
        public async Task<dynamic> CreateActivity(
            CreateActivityDto create
        )
        {
            var response = await _repo.CreateActivity(create);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Id comes from the route and the DTO from the body, and both go to the repository with
        /// the body first and the id second.
        /// </summary>
        [HttpPut("{Id}")]

        public async Task<dynamic> UpdateActivity(
            ActivityUpdateDto activityUpdate,
            Guid Id
        )
        {
            var response = await _repo.UpdateActivity(activityUpdate, Id);
            return StatusCode(response.StatusCode, response);
        }

        [HttpDelete("delete/{Id}")]
        public async Task<dynamic> DeleteActivity(
            Guid Id
       )
        {
            var response = await _repo.DeleteActivity(Id);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPut("update-status/{Id}")]
        public async Task<dynamic> UpdateStatus(Guid Id, [FromQuery] Guid statusId)
        {
            var response = await _repo.UpdateStatus(Id, statusId);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// statusId is optional, so the repository receives null when the query leaves it out.
        /// </summary>
        [HttpDelete("delete-activity-status/{Id}")]

        public async Task<dynamic> DeleteActivityStatus(
            Guid Id,
            [FromQuery]
            Guid? statusId
        )
        {
            var response = await _repo.DeleteActivityStatus(Id, statusId);
            return StatusCode(response.StatusCode, response);
        }

        [HttpGet("get-pipelines-deals-DDL")]
        public async Task<dynamic> GetPipelineDeals()
        {
            var response = await _repo.GetPipelineDealsDDL();
            return StatusCode(response.StatusCode, response);
        }

        [HttpGet("get-users-teams-DDL")]
        public async Task<dynamic> GetUsersTeamsDDL()
        {
            var response = await _repo.GetUsersTeams();
            return StatusCode(response.StatusCode, response);
        }



    }
}
