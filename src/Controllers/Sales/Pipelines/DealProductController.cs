/*
 * Manages products attached to deals. It lists candidate products for a pipeline, creates or adds
 * a product in a deal, updates or removes one, and pages a deal's products. Every action forwards
 * to the injected product repository and returns its result with the status code that result
 * carries.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.ProductDto;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("deal/product")]
    [ApiController]
    [Authorize]
    public class DealProductController : ControllerBase
    {
        private readonly IDealProductRepo _dealProductRepo;
        public DealProductController(IDealProductRepo _dealProductRepo)
        {
            this._dealProductRepo=_dealProductRepo;
        }

        /// <summary>
        /// pipelineId and search have no slot in the route template, so both bind from the query
        /// string.
        /// </summary>
        [HttpGet("get-products-list")]
        public async Task<object> GetProductsList(Guid pipelineId, string? search)
        {
            var res = await _dealProductRepo.GetProductsList(pipelineId, search);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// Under [ApiController] the undecorated complex dto is inferred to come from the JSON
        /// request body.
        /// </summary>
        [HttpPost("create-product-in-deal")]
        public async Task<object> CreateProductInDeal(CreateProductInDealDto dto)
        {
            var res = await _dealProductRepo.CreateDealProduct(dto);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("add-product-in-deal")]
        public async Task<object> AddProductInDeal(AddProductInDealDto dto)
        {
            var res = await _dealProductRepo.AddProductInDeal(dto);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The :guid constraint makes a non-GUID Id miss this route entirely, giving a 404 rather
        /// than a model-binding 400.
        /// </summary>
        [HttpPut("update-product-in-deal/{Id:guid}")]
        public async Task<object> UpdateProductInDeal(Guid Id, UpdateProductInDealDto dto)
        {
            var res = await _dealProductRepo.UpdateDealProduct(Id, dto);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// Id comes from the route, while DealId is absent from the template and so is read from
        /// the query string.
        /// </summary>
        [HttpDelete("delete-product-in-deal/{Id}")]
        public async Task<object> DeleteProductInDeal(Guid Id, Guid DealId)
        {
            var res = await _dealProductRepo.DeleteProduct(Id, DealId);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The bare [HttpGet] serves the controller's root path. dealId is taken from the query
        /// string next to the paging and sorting options.
        /// </summary>
        [HttpGet]
        public async Task<object> GetProducts(Guid dealId, [FromQuery] PaginationFilter paginationFilter, string? search, string? order, string? sortBy)
        {
            var res = await _dealProductRepo.GetProducts(dealId,paginationFilter, search, order, sortBy);
            return StatusCode(res.StatusCode, res);
        }
    }
}
