/*
 * Reads, updates and deletes pipeline boards through the injected board repository. Each action
 * returns the repository's status code and uses its result as the body.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Authorize]
    [Route("pipeline-boards")]
    [ApiController]
    public class PipelineBoardController : ControllerBase
    {
        private readonly IPipelineBoardRepo _repo;
        public PipelineBoardController(IPipelineBoardRepo pipelineBoardRepo)
        {
            _repo = pipelineBoardRepo;
        }

        /// <summary>
        /// This route and get-board/{id} both take a Guid. The extra literal segment keeps them
        /// apart, since {id} alone matches only a single segment. A non-GUID value here fails
        /// binding, and [ApiController] answers it with a 400.
        /// </summary>
        [HttpGet("{id}")]
        public async Task<IActionResult> GetPipelineBoards(Guid id)
        {
            var res = await _repo.GetPipelineBoards(id);

            return StatusCode(res.StatusCode, res);
        }

        [HttpGet("get-board/{id}")]
        public async Task<IActionResult> GetBoardAsync(Guid id)
        {
            var res = await _repo.GetBoardAsync(id);

            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The board id comes from the route and the new values from the JSON body, and both are
        /// handed to the repository together.
        /// </summary>
        [HttpPut("{id}")]
        public async Task<IActionResult> UpdateBoard(Guid id, [FromBody] PipelineBoardUpdateDto pipelineBoardUpdateDto)
        {
            var res = await _repo.UpdateBoard(id, pipelineBoardUpdateDto);

            return StatusCode(res.StatusCode, res);
        }

        [HttpDelete("{id}")]
        public async Task<IActionResult> DeleteBoard(Guid id)
        {
            var res = await _repo.DeleteBoard(id);

            return StatusCode(res.StatusCode, res);
        }
    }
}
