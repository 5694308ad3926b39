/*
 * Sets or clears the calling user's pin flag on one pipeline, updating that user's existing
 * settings row or adding one, and reports the outcome as a status code and message rather than
 * throwing.
 */
using System.Linq.Expressions;
using System.Security.Cryptography;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Utils.Enums;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using VisibilityLevel = syreren.Utils.Enums.RoleEnums.VisibilityLevel;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    public async Task<ResponseType> PinUnpinPipeline(pinDto pinDto)
    {
        ResponseType _response = new ResponseType();
        var authUserId = _jwt.ExtractUserId();
        try
        {
            // The filtered Include loads only the caller's settings rows for this pipeline, so the
            // check below sees no other users' rows.
            var pipeline = await _context.Pipelines
                .Include(p => p.UserPipelineSettings!.Where(p => p.UserId == authUserId && p.PipelineId == pinDto.PipelineId))
                .Where(p => p.Id == pinDto.PipelineId)
                .FirstOrDefaultAsync();

            // An unknown pipeline id returns 404 before any settings row is added.
            if (pipeline == null)
            {
                _response.StatusCode = 404;
                _response.Message = "No such pipeline found!";
                return _response;
            }

            if (pipeline.UserPipelineSettings is not null &&
                pipeline.UserPipelineSettings.Any(ups => ups.UserId == authUserId))
            {
                // Update existing pipe settings
                var existingSetting = pipeline.UserPipelineSettings.Where(ups => ups.UserId == authUserId).FirstOrDefault();
                // The Any check above guarantees a matching row, so existingSetting is not null
                // here.
                existingSetting!.IsPin = pinDto.IsPin;
                _context.UserPipelineSettings.Update(existingSetting);
            }
            else
            {
                // Create new pipe setting
                var setting = new UserPipelineSettings
                {
                    UserId = authUserId,
                    PipelineId = pinDto.PipelineId,
                    IsPin = pinDto.IsPin
                };
                _context.UserPipelineSettings.Add(setting);
            }
            // One save persists whichever branch ran, update or insert.
            await _context.SaveChangesAsync();

            _response.StatusCode = 200;
            _response.Message = "Pipeline pin Update successfully!";
            return _response;
        }
        catch (Exception ex)
        {
            _response.StatusCode = 500;
            // Prefers the inner exception's message, such as the database error under an update
            // failure, otherwise the outer message.
            _response.Message = ex.InnerException?.Message ?? ex.Message;
            return _response;
        }
    }


}
