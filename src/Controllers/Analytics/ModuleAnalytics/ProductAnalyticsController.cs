/*
 * Serves product analytics under module-analytics/product to authenticated callers. Each POST
 * binds a ModuleAnalyticsFilter from the JSON body and forwards it to one method of the injected
 * product analytics repository. It answers with the returned ResponseType at that result's status
 * code.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    [ApiController]
    [Route("module-analytics/product")]
    [Authorize]
    public class ProductAnalyticsController : ControllerBase
    {
        //Fields
        private readonly IProductAnalyticsRepo _productAnalyticsRepo;

        //Constructor
        public ProductAnalyticsController(IProductAnalyticsRepo _productAnalyticsRepo)
        {
            this._productAnalyticsRepo = _productAnalyticsRepo;
        }

        //Routes
        [HttpPost("products-count")]
        public async Task<Object> GetProductsCount([FromBody] ModuleAnalyticsFilter filter)
        {
            // The whole ResponseType, not only its data, is serialized as the body under
            // res.StatusCode, whatever that code is.
            var res = await _productAnalyticsRepo.GetProductsCount(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// ASP.NET Core route matching ignores case, so this mixed-case segment also answers to an
        /// all-lowercase URL.
        /// </summary>
        [HttpPost("active-Inactive-count")]
        public async Task<Object> GetActiveInActiveCount([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _productAnalyticsRepo.GetActiveInActiveCount(filter);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// The most-products-by-users route is served by the repository's GetTopUsersProduct.
        /// </summary>
        [HttpPost("most-products-by-users")]
        public async Task<Object> GetTopUsersProduct([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _productAnalyticsRepo.GetTopUsersProduct(filter);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("recent-products")]
        public async Task<Object> GetRecentProducts([FromBody] ModuleAnalyticsFilter filter)
        {
            var res = await _productAnalyticsRepo.GetRecentProducts(filter);
            return StatusCode(res.StatusCode, res);
        }
    }
}
