/*
 * Accepts new deal reasons from authenticated callers and hands them to the injected reason
 * repository. The reply's HTTP status is the one carried by the repository result.
 */
using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("deal-reasons")]
    [ApiController]
    [Authorize]
    public class DealReasonController : ControllerBase
    {
        private readonly IDealReasonRepo _dealReasonRepo;
        public DealReasonController(IDealReasonRepo _dealReasonRepo)
        {
            this._dealReasonRepo=_dealReasonRepo;
        }

        [HttpPost]
        public async Task<object> AddDealReason(AddDealReasonDto dto)
        {
            var res = await _dealReasonRepo.AddDealReason(dto);
            return StatusCode(res.StatusCode, res);
        }
    }
}
