/*
 * Exposes import endpoints for pipelines, deals, organizations, contacts, activities and pipeline
 * files, plus a sample deal file download. Every action first obtains an IImportPipelineRepo by
 * calling the injected factory with the fixed key in _importType, then awaits one method on it.
 * Results go back with their own status code, except for the sample download, which returns raw
 * bytes or a 404. Only the factory is stored, so no repository instance is kept between calls.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales;
using syreren.DTO.Sales.ImportDto;
using syreren.Repositories.SalesRepo.ImportRepo;
using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Net;

namespace syreren.Controllers.Sales.Pipelines
{
    [Route("import-deals")]
    [ApiController]
    [Authorize]
    public class ImportDealController : ControllerBase
    {
        /// <summary>
        /// Given a key string, this delegate returns an IImportPipelineRepo. It is the only
        /// dependency the controller holds.
        /// </summary>
        private readonly Func<string, IImportPipelineRepo> _emailServiceFactory;
        /// <summary>
        /// This key is passed to the factory by every action, so changing it switches the
        /// repository used by all endpoints here at once.
        /// </summary>
        private readonly string _importType = "background";

        public ImportDealController(Func<string, IImportPipelineRepo> emailServiceFactory)
        {
            _emailServiceFactory = emailServiceFactory;
        }

        [HttpGet("get-pipelines-list")]
        public async Task<object> GetPipelineListAsync()
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.GetPipelineListAsync();
            return StatusCode(res.StatusCode, res);
        }


        /// <summary>
        /// This is a POST with a JSON body rather than a GET, so the listing criteria travel in
        /// DealImportDealListRequest.
        /// </summary>
        [HttpPost("get-pipelines-deal-list")]
        public async Task<object> GetPipelineDealListAsync([FromBody] DealImportDealListRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.GetPipelineDealListAsync(request);
            return StatusCode(res.StatusCode, res);
        }

        /// <summary>
        /// [FromForm] binds the request from posted form fields, which is the binding used for
        /// multipart file uploads.
        /// </summary>
        [HttpPost("upload-deals-file")]
        public async Task<object> UploadDealFileAsync([FromForm] UploadDealFileRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.UploadDealFileAsync(request);
            return StatusCode(res.StatusCode, res);
        }

        [HttpGet("download-deals-sample-file/{id:guid}")]
        public async Task<IActionResult> DownloadDealSampleFileAsync(Guid id)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            byte[] pdfBytes = await _service.DownloadDealSampleFileAsync(id);
            // A null byte array counts as no data for this id. It is answered with a 404 and a
            // small status and message object instead of a file.
            if (pdfBytes == null)
            {
                return NotFound(new { StatusCode = (int)HttpStatusCode.NotFound, Message = "No data found against the provided id" });
            }

            string filename = "DealSampleFile.xls";
            // The bytes are sent as a file download with the spreadsheet content type and the
            // fixed name DealSampleFile.xls.
            return File(pdfBytes, "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", filename);
        }




        /// <summary>
        /// The organization, contact, activity and pipeline uploads below follow the same
        /// form-bound pattern, differing only in request type and repository method.
        /// </summary>
        [HttpPost("upload-organizations-file")]
        public async Task<object> UploadOrganizationFileAsync([FromForm] UploadOrganizationFileRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.UploadOrganizationFileAsync(request);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("upload-contacts-file")]
        public async Task<object> UploadContactFileAsync([FromForm] UploadContactFileRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.UploadContactFileAsync(request);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("upload-activities-file")]
        public async Task<object> UploadActivityFileAsync([FromForm] UploadActivityFileRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.UploadActivityFileAsync(request);
            return StatusCode(res.StatusCode, res);
        }

        [HttpPost("upload-pipelines-file")]
        public async Task<object> UploadPipelineFileAsync([FromForm] UploadPipelineFileRequest request)
        {
            IImportPipelineRepo _service = _emailServiceFactory(_importType);
            var res = await _service.UploadPipelineFileAsync(request);
            return StatusCode(res.StatusCode, res);
        }
    }
}
