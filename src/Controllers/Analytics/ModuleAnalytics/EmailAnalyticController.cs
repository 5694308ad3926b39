/*
 * Serves email analytics under the email-analytics prefix for authenticated callers. Two GET
 * routes take no input and return email accounts or generated reports. The POST routes bind a
 * CounterEmailAnalyticDto, or a GenerateEmailAnalyticReportDto for report generation, and forward
 * it to the injected repository. Each action returns the repository's ResponseType under that
 * result's own status code, so status decisions are made in the repository, not here.
 */
using syreren.DTO.Analytics.ModuleAnalytics.Email;
using syreren.Repositories.Analytics.ModuleAnalytics;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Analytics.ModuleAnalytics
{
    [ApiController]
    [Route("email-analytics")]
    [Authorize]
    public class EmailAnalyticController : ControllerBase
    {
        /// <summary>
        /// Injected repository that backs every action; the controller keeps no other state between
        /// requests.
        /// </summary>
        private readonly IEmailAnalyticRepo _repo;

        public EmailAnalyticController(IEmailAnalyticRepo repo)
        {
            _repo = repo;
        }

        [HttpGet("accounts")]
        public async Task<object> GetEmailCAccountAsync()
        {
            var res = await _repo.GetEmailAccountsAsync();
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("counts")]
        public async Task<object> GetEmailCountAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetEmailCountAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("open-closed-kpis")]
        public async Task<object> GetOpenClosedAnalyticsAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetOpenedClosedGraphDataAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("responded-not-responded-kpis")]
        public async Task<object> GetRespondedNotRespondedAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetRespondedNotRespondedAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("email-analysis")]
        public async Task<object> GetTopEmailAnalysisAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetTopEmailAnalysisAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("all-email-counts")]
        public async Task<object> GetAllEmailCountsAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetAllEmailCountsAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        /// <summary>
        /// The associated-accounts route is served by EmailAccountCounterAsync, not by the
        /// GetEmailAccountsAsync call behind the accounts route.
        /// </summary>
        [HttpPost("associated-accounts")]
        public async Task<object> GetAssociatedAccountAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.EmailAccountCounterAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpPost("interactions")]
        public async Task<object> GetTopInteractionAsync([FromBody] CounterEmailAnalyticDto filter)
        {
            var res = await _repo.GetEmailInteractionsAsync(filter);
            return StatusCode(res.StatusCode,res);
        }

        [HttpGet("get-generated-reports")]
        public async Task<object> GetEmailGeneratedReportsAsync()
        {
            var res = await _repo.GetReports();
            return StatusCode(res.StatusCode,res);
        }

        /// <summary>
        /// Report handling is split over three routes: this POST goes to GenerateEmailReportAsync,
        /// the get-generated-reports GET goes to GetReports, and the download route goes to
        /// DownloadGeneratedEmailReportAsync keyed by a Guid.
        /// </summary>
        [HttpPost("generate-reports")]
        public async Task<object> GenerateEmailReportAsync([FromBody] GenerateEmailAnalyticReportDto filter)
        {
            var res = await _repo.GenerateEmailReportAsync(filter);
            return StatusCode(res.StatusCode,res);
        }


        /// <summary>
        /// Because of the guid constraint, an id that does not parse as a Guid matches no route and
        /// gets a 404 without reaching the repository. The result goes through StatusCode like the
        /// other actions, so it is sent serialized as the response body.
        /// </summary>
        [HttpGet("download-generated-reports/{id:guid}")]
        public async Task<object> DownloadGeneratedEmailReportAsync(Guid id)
        {
            var res = await _repo.DownloadGeneratedEmailReportAsync(id);
            return StatusCode(res.StatusCode,res);
        }

    }
}
