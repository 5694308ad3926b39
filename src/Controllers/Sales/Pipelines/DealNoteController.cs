/*
 * Routes create, edit, list and delete requests for deal notes to the injected note service. Each
 * action awaits one service call and replies with the status code carried by that result, using
 * the result as the body. The controller keeps no state beyond the service reference.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealNoteDto;
using syreren.DTO.Sales.ProductDto;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Services.Sales.Pipelines;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("deal/note")]
    [ApiController]
    [Authorize]
    public class DealNoteController : ControllerBase
    {
        private readonly IDealNoteService _dealNoteService;
        public DealNoteController(IDealNoteService _dealNoteService)
        {
            this._dealNoteService=_dealNoteService;
        }

        [HttpPost]
        public async Task<object> AddNote([FromBody] AddDealNoteDto dto)
        {
            var res = await _dealNoteService.AddNote(dto);
            return StatusCode(res.StatusCode, res);
        }


        /// <summary>
        /// The note id comes from the route and the edited fields from the JSON body. A route
        /// segment that is not a valid GUID fails model binding, and [ApiController] turns that
        /// into a 400 before the service is called.
        /// </summary>
        [HttpPut("{Id}")]
        public async Task<object> EditNote([FromRoute] Guid Id, [FromBody] UpdateDealNoteDto dto)
        {
            var res = await _dealNoteService.EditNote(Id,dto);
            return StatusCode(res.StatusCode, res);
        }

        [HttpGet("{dealId}")]
        public async Task<object> GetNotes([FromRoute] Guid dealId, [FromQuery] PaginationFilter paginationFilter, string? search, string? order, string? sortBy)
        {
            var res = await _dealNoteService.GetNotes(dealId, paginationFilter, search, order, sortBy);
            return StatusCode(res.StatusCode, res);
        }

        [HttpDelete("{Id}")]
        public async Task<object> DeleteNote([FromRoute] Guid Id)
        {
            var res = await _dealNoteService.DeleteNote(Id);
            return StatusCode(res.StatusCode, res);

        }
    }
}
