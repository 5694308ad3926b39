/*
 * Exposes a deal's log entries to authenticated callers. It passes the route's deal id straight to
 * the injected log repository and echoes back whatever result it returns.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealNoteDto;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("deal/log")]
    [ApiController]
    [Authorize]
    public class DealLogController : ControllerBase
    {
        private readonly IDealLogRepo _dealLogRepo;
        public DealLogController(IDealLogRepo _dealLogRepo)
        {
            this._dealLogRepo=_dealLogRepo;
        }

        [HttpGet("{dealId}")]
        public async Task<object> GetLogs([FromRoute] Guid dealId)
        {
            var res = await _dealLogRepo.GetLogs(dealId);
            // The HTTP status is taken from the repository result itself, and the whole result
            // object becomes the response body.
            return StatusCode(res.StatusCode, res);
        }
    }
}
