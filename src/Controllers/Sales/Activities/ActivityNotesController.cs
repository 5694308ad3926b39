/*
 * Adds, edits, lists and deletes notes of activities by passing each request to the injected notes
 * repository and mirroring its status code and response object in the reply. Adding and editing
 * take JSON bodies with separate DTOs.
 */
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.ActivityDto;
using syreren.Repositories.SalesRepo.ActivitiesRepo;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace syreren.Controllers.Sales.Activities
{
    [Route("activity/note")]
    [ApiController]
    [Authorize]
    public class ActivityNotesController(IActivityNotesRepo _activityNotesRepo) : ControllerBase
    {
        private IActivityNotesRepo _notesRepo = _activityNotesRepo;

        [HttpPost]
        public async Task<dynamic> AddNote(
            [FromBody]
            AddActivityNoteDto dto
        )
        {
            var response = await _notesRepo.AddNotes(dto);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// The route Id names the note being edited, and the body uses a different DTO from the one
        /// used for adding.
        /// </summary>
        [HttpPut("{Id}")]
        public async Task<dynamic> EditNote(
            [FromRoute] Guid Id,
            [FromBody]
            UpdateActivityNoteDto dto
        )
        {
            var response = await _notesRepo.UpdateNotes(Id, dto);
            return StatusCode(response.StatusCode, response);
        }


        /// <summary>
        /// search and sortBy are optional query values that reach the repository as null when they
        /// are missing.
        /// </summary>
        [HttpGet("{activityId}")]
        public async Task<dynamic> GetNotes(
            [FromRoute] Guid activityId,
            [FromQuery] PaginationFilter paginationFilter,
            string? search,
            int? sortBy
        )
        {
            var response = await _notesRepo.GetNotes(activityId, paginationFilter, search, sortBy);
            return StatusCode(response.StatusCode, response);
        }

        /// <summary>
        /// GET and DELETE share a single-segment template and are told apart only by the HTTP verb.
        /// The GET segment is an activity id, while the DELETE segment is a note id.
        /// </summary>
        [HttpDelete("{Id}")]
        public async Task<dynamic> DeleteNote(
            [FromRoute] Guid Id
        )
        {
            var response = await _notesRepo.DeleteNotes(Id);
            return StatusCode(response.StatusCode, response);
        }

    }
}
