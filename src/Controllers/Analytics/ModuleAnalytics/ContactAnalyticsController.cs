/*
 * Serves contact analytics to authenticated callers. Each POST action binds a
 * ModuleAnalyticsFilter from the JSON body and hands it to the injected contact analytics
 * repository. It then replays the status code carried by the returned ResponseType, with that
 * whole result as the response body.
 */
using syreren.DTO.Analytics.ModuleAnalytics;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    [ApiController]
    [Route("module-analytics/contact")]
    [Authorize]
    public class ContactAnalyticsController : ControllerBase
    {
        // Fields
        private readonly IContactAnalyticsRepo _contactAnalyticsRepo;
        // Constructor
        public ContactAnalyticsController(IContactAnalyticsRepo _contactAnalyticsRepo) 
        {
            this._contactAnalyticsRepo = _contactAnalyticsRepo;
        }
        /// <summary>
        /// Answers at module-analytics/contact/contacts-count; POST is used so that the filter can
        /// travel in the request body.
        /// </summary>
        [HttpPost("contacts-count")]
        public async Task<Object> GetContactsCount([FromBody] ModuleAnalyticsFilter filter)
        {
            ResponseType res = await _contactAnalyticsRepo.GetContactCounts(filter);
            return StatusCode(res.StatusCode, res);
        }
        [HttpPost("contact-analysis")]
        public async Task<Object> GetContactAnalysis([FromBody] ModuleAnalyticsFilter filter)
        {
            ResponseType res = await _contactAnalyticsRepo.GetContactsAnalysis(filter);
            return StatusCode(res.StatusCode, res);
        }
    }
}
