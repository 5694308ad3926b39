/*
 * Exposes pipelines and their boards over HTTP: listing, details, paged retrieval with filters,
 * creation, update, pin changes, reordering, cloning and deletion of pipelines, plus updating,
 * cloning, deleting and repositioning boards. Each action passes its bound input to the injected
 * pipeline repository. Except for the board-position update, every action replies with the
 * repository's status code and its response object. In ASP.NET Core routing, literal segments such
 * as update-board, edit-pin, board-delete and update-pipeline-index take precedence over the {id}
 * and {Id} templates, so those paths never reach UpdatePipeline or DeletePipeline.
 */
using System.Net;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Utils.Enums;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [ApiController]
    [Route("pipelines")]
    [Authorize]
    public class PipelineController(IPipelineRepo pipelineRepo) : ControllerBase
    {
        private readonly IPipelineRepo _repo = pipelineRepo;

        [HttpGet]
        public async Task<IActionResult> GetPipelines()
        {
            var response = await _repo.GetPipelines();
            return StatusCode(response.StatusCode, response);
        }

        [HttpPut("update-board")]
        public async Task<dynamic> UpdateBoard(UpdateBoardDto dto)
        {
            var response = await _repo.UpdateBoard(dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// The :guid constraint means a segment that is not a Guid fails to match this route and
        /// yields a 404, not a binding error.
        /// </summary>
        [HttpGet("pipeline-details/{pipelineId:guid}")]
        public async Task<IActionResult> GetPipelineDetails(Guid pipelineId)
        {
            var response = await _repo.GetPipelineDetails(pipelineId);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// All three values come from the query and are packed into a DeleteBoardDto. moveToBoardId
        /// stays a string while deleteBoardId is a Guid, and ReasonId is null when it is left out.
        /// </summary>
        [HttpDelete("board-delete")]
        public async Task<dynamic> DeleteBoard(Guid deleteBoardId, string moveToBoardId, Guid? ReasonId)
        {
            var dto = new DeleteBoardDto()
            {
                deleteBoardId = deleteBoardId,
                moveToBoardId = moveToBoardId,
                ReasonId = ReasonId
            };
            var response = await _repo.DeleteBoard(dto);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPost("board-clone")]
        public async Task<dynamic> CloneBoard(CloneBoardDto dto)
        {

            var response = await _repo.CloneBoard(dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Every filter has a default, so a bare request asks for the grid view, all activity
        /// types, DealFilterBy.All, an empty order, sortBy "none" and empty search values. The
        /// values are passed on by position, with pipelineId first.
        /// </summary>
        [HttpGet("{pipelineId:guid}")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(DynamicResponseType<PiplelineDisplayTypeResponse>), (int)HttpStatusCode.OK)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.NotFound)]
        public async Task<IActionResult> GetPipeline(
            [FromQuery] PaginationFilter paginationFilter,
            [FromRoute] Guid pipelineId,
            string displayType = "grid",
            string activityType = "all",
            DealFilterBy? filter = DealFilterBy.All,
            string order = "",
            string? sortBy = "none",
            string? searchBy = "",
            string? searchQuery = ""
        )
        {
            var response = await _repo.GetPipelineById(pipelineId, paginationFilter, displayType, activityType, filter, order, sortBy, searchBy, searchQuery);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// Unlike the routes above, pipelineId has no :guid constraint, so a non-Guid segment
        /// matches and then fails model binding, which [ApiController] turns into a 400. filter is
        /// null when it is missing.
        /// </summary>
        [HttpGet("get-activities-count/{pipelineId}")]
        public async Task<IActionResult> GetActivitiesCountAsync(
                Guid pipelineId,
                DealFilterBy? filter
        )
        {
            var res = await _repo.GetActivitiesCountAsync(pipelineId, filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// A 204 from the repository is turned into NoContent(), so the success reply has no body.
        /// Any other status returns the repository's response object as the body.
        /// </summary>
        [HttpPut("{pipelineId:guid}/board-positions")]
        [Consumes("application/json")]
        [Produces("application/json")]
        [ProducesResponseType((int)HttpStatusCode.NoContent)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.NotFound)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.Conflict)]
        [ProducesResponseType(typeof(DynamicResponseType<>), (int)HttpStatusCode.InternalServerError)]
        public async Task<IActionResult> UpdateBoardPosition(
            [FromRoute] Guid pipelineId,
            UpdatePipelineBoardPositionRequestDto updatePipelineBoardPositionRequestDto
        )
        {
            var response = await _repo.UpdatePipelineBoardPosition(updatePipelineBoardPositionRequestDto, pipelineId);
            return response.StatusCode == StatusCodes.Status204NoContent
                ? NoContent()
                : StatusCode(response.StatusCode, response);
        }

        [HttpPost]
        public async Task<IActionResult> CreatePipeline(
            [FromBody] PipelineCreateDto pipelineDto
        )
        {
            var response = await _repo.CreatePipelineAsync(pipelineDto);
            return StatusCode(response.StatusCode, response);
        }

        [HttpPut("{id}")]
        public async Task<IActionResult> UpdatePipeline(
            UpdatePipelineDto updatePipelineDto
        )
        {
            var response = await _repo.UpdatePipeline(updatePipelineDto);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// One endpoint serves both pinning and unpinning, and the body DTO is handed unchanged to
        /// PinUnpinPipeline.
        /// </summary>
        [HttpPut("edit-pin")]
        public async Task<IActionResult> EditpinPipeline(
            [FromBody] pinDto pinDto
        )
        {
            var response = await _repo.PinUnpinPipeline(pinDto);
            return StatusCode(response.StatusCode, response);
        }

        [HttpDelete("{Id}")]
        public async Task<IActionResult> DeletePipeline(
            [FromRoute] Guid Id
        )
        {
            var response = await _repo.DeletePipelineAsync(Id);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// pipelineId matches the route segment and is passed on its own to ClonePipelineAsync.
        /// </summary>
        [HttpPost("clone/{pipelineId}")]
        public async Task<IActionResult> ClonePipeline(
            Guid pipelineId
        )
        {
            var response = await _repo.ClonePipelineAsync(pipelineId);
            return StatusCode(response.StatusCode, response);
        }

        [HttpGet("pipeline-teams-DDL/{pipelineId}")]
        public async Task<IActionResult> PipeLineTeamsDDL(Guid pipelineId)
        {
            var response = await _repo.PipeLineTeamsDDL(pipelineId);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// pipelineId and index both bind from the query string, and an index that is not an
        /// integer is rejected with a 400 before the repository runs.
        /// </summary>
        [HttpPut("update-pipeline-index")]
        public async Task<dynamic> UpdatePipelineIndex(Guid pipelineId, int index)
        {
            var response = await _repo.UpdatePipelineIndex(pipelineId, index);
            return StatusCode(response.StatusCode, response);
        }
    }
}
