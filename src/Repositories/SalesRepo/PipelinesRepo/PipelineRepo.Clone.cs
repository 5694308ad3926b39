/*
 * Handles a pipeline clone request inside one database transaction. It resolves the account's
 * parent id from the logged-in user and looks up the pipeline only among that parent's pipelines.
 * It then passes the pipeline id to one of three helpers, chosen by whether the pipeline has a
 * ParentId and whether it has Children. Every outcome is reported through a ResponseType carrying
 * a status code and a message.
 */
using AutoMapper;
using syreren.DTO.Sales.PipelineDto;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using static Google.Apis.Requests.BatchRequest;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {
        public async Task<ResponseType> ClonePipelineAsync(Guid pipelineId)
        {
            var transaction = await _context.Database.BeginTransactionAsync();
            ResponseType _response = new ResponseType();

            try
            {
                var userId = _jwt.ExtractUserId();
                var loggedInUser = userId;

                var parentIdHelper = new ExtractParentId(_context);
                // Pipelines are looked up by this parent id rather than the caller's own id, so a
                // pipeline owned by another account is reported as 404.
                Guid parentId = await parentIdHelper.GetParentIdAsync(loggedInUser);


                // Children is loaded eagerly because the branch checks below read
                // pipeline.Children.
                Pipeline? pipeline = await _context.Pipelines
                         .Include(query => query.Children)
                 .FirstOrDefaultAsync(p => (p.Id == pipelineId) && (p.UserId == parentId));


                if (pipeline == null)
                {
                    _response.StatusCode = 404;
                    _response.Message = "Pipeline not found.";
                    return _response;
                }

                // A pipeline with a ParentId goes to CreateChildPipeline; the two checks below
                // need ParentId to be null.
                if (pipeline.ParentId is not null)
                {
                    await CreateChildPipeline(pipeline.Id);

                }
                if (pipeline.ParentId is null && !pipeline.Children.Any())
                {
                    // for full control pipeline 
                    await CreatePipeline(pipeline.Id);
                }
                if (pipeline.ParentId is null && pipeline.Children.Any())
                {
                    // for full control pipeline 
                    await CreatePipelineWithChildren(pipeline.Id);
                }

                // All tracked changes are saved before the commit, so everything is written as one
                // unit.
                await _context.SaveChangesAsync();
                _response.StatusCode = 200;
                await transaction.CommitAsync();
                _response.Message = "Pipeline cloned successfully!";
                return _response;
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();
                _response.StatusCode = 500;
                // The inner exception's message is preferred, falling back to the outer message.
                _response.Message = ex.InnerException?.Message ?? ex.Message;
                return _response;
            }
            finally
            {
                if (transaction is not null)
                    await transaction.DisposeAsync();
            }
        }

    }
}
