/*
 * Exposes HTTP endpoints that add, replace, delete, list and download the attachments of an
 * activity. Each action hands its bound input to the injected attachments repository and turns the
 * returned response object into the HTTP reply. The response's StatusCode becomes the HTTP status,
 * and the whole object is sent as the body. Apart from the repository reference no state is kept,
 * and the actions can be called in any order.
 */
using syreren.DTO.Global.ListDto.ContactDtos;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Activities
{
    [Route("activity/attachment")]
    [ApiController]
    [Authorize]
    public class ActivityAttachmentsController(IActivityAttachmentsRepo activityAttachmentsRepo) : ControllerBase
    {
        /// <summary>
        /// Keeps the primary-constructor repository so that all five actions use the one instance
        /// that dependency injection supplies to this controller.
        /// </summary>
        private IActivityAttachmentsRepo _attachmentsRepo = activityAttachmentsRepo;

        [HttpPost]
        public async Task<dynamic> AddAttachment(
            [FromForm] AddActivityAttachmentDto dto
         )
        {
            var response = await _attachmentsRepo.AddAttachment(dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Id has no route segment, so under [ApiController] it binds from the query string. The
        /// form body reuses the DTO used for adding.
        /// </summary>
        [HttpPut]
        public async Task<dynamic> UpdateAttachment(
            Guid Id,
            [FromForm] AddActivityAttachmentDto dto
        )
        {
            var response = await _attachmentsRepo.UpdateAttachment(Id, dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// Both Id and ActivityId bind from the query string; a value that is not a valid Guid is
        /// rejected with a 400 before the repository is called.
        /// </summary>
        [HttpDelete]
        public async Task<dynamic> DeleteAttachment(
            Guid Id,
            Guid ActivityId

        )
        {
            var response = await _attachmentsRepo.DeleteAttachment(Id, ActivityId);
            return StatusCode(response.StatusCode, response);
        }



        [HttpGet("{activityId}")]
        public async Task<dynamic> GetAttachments(
            [FromRoute] Guid activityId,
            [FromQuery] PaginationFilter paginationFilter,
            string? search,
            AttachmentSortBy? sortBy

        )
        {
            var response = await _attachmentsRepo.GetAttachments(activityId, paginationFilter, search, sortBy);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// The download/ prefix makes this a two-segment path, so it never clashes with the
        /// single-segment {activityId} listing route.
        /// </summary>
        [HttpGet("download/{Id}")]
        public async Task<dynamic> DownloadAttachment([FromRoute] Guid Id)
        {
            var response = await _attachmentsRepo.DownloadAttachment(Id);
            return StatusCode(response.StatusCode, response);
        }


    }
}
