/*
 * Serves deal types through the injected type repository. It offers a list from GetDDL, a paged
 * and searchable listing, and add, update and delete actions. Each action forwards one call and
 * replies with that result's status code, using the result as the body.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealType;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("deal/type")]
    [ApiController]
    [Authorize]
    public class DealTypeController : ControllerBase
    {
        private readonly IDealTypeRepo _repo;

        public DealTypeController(IDealTypeRepo _repo)
        {
            this._repo = _repo;
        }

        /// <summary>
        /// Takes no paging, search or sort input, unlike get-types below, and returns whatever the
        /// repository's GetDDL yields.
        /// </summary>
        [HttpGet("get-types-DDL")]
        public async Task<object> GetDealTypesDDL()
        {
            var res = await _repo.GetDDL();
            return StatusCode(res.StatusCode, res);
        }

        [HttpGet("get-types")]
        public async Task<object> GetDealTypes([FromQuery] PaginationFilter paginationFilter, string? search, string? order, string? sortBy)
        {
            var res = await _repo.GetAll(paginationFilter, search, order, sortBy);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("add")]
        public async Task<object> AddDealType([FromBody] AddOrUpdateDealTypeDto dto)
        {
            var res = await _repo.Add(dto);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// Add and update share one dto type. The Id in the route is what tells the repository
        /// which record to change.
        /// </summary>
        [HttpPut("update/{Id}")]
        public async Task<object> UpdateDealType(Guid Id, [FromBody] AddOrUpdateDealTypeDto dto)
        {
            var res = await _repo.Update(Id, dto);
            return StatusCode(res.StatusCode, res);
        }

        [HttpDelete("delete/{Id}")]
        public async Task<object> DeleteDealType(Guid Id)
        {
            var res = await _repo.Delete(Id);
            return StatusCode(res.StatusCode, res);
        }
    }
}
