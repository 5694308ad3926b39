/*
 * Two read-only pipeline lookups, each returning a ResponseType with status 200, 404 or 500. The
 * first resolves the caller from the JWT, maps that user to a parent id, and returns team id/name
 * pairs only for a pipeline whose owner is that parent. The second loads one pipeline by id with
 * its boards sorted by index, its team ids and its user ids. Both catch any exception and report
 * it as a 500.
 */
using System.Linq.Expressions;
using syreren.Context;
using syreren.DTOs.RequestType;
using syreren.Interfaces.Sales.Pipeline;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.Token;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo;

public partial class PipelineRepo : IPipelineRepo
{
    /// <summary>
    /// A 404 here covers three cases the caller cannot tell apart: the pipeline id doesn't exist,
    /// it belongs to a different parent, or it has no teams.
    /// </summary>
    public async Task<ResponseType> GetAllTeamsRepository(Guid pipelineId){
        ResponseType response = new ResponseType();

        try
        {
            var UserId = _jwt.ExtractUserId();
            Guid userId = UserId;
            ExtractParentId extractParentId = new ExtractParentId(_context);
            // Pipelines are filtered on their UserId against this parent id, not against the
            // caller's own id.
            Guid parentId = await extractParentId.GetParentIdAsync(userId);

            var Data = await _context.PipelineTeams
                                        .Include(x => x.Team)
                                        .Where(x => x.PipelineId == pipelineId && x.Pipeline.UserId == parentId)
                                        .Select(x => new Joy<Guid,string>(
                                            x.TeamId,
                                            x.Team.Name
                                        )).ToListAsync();
            // An empty result becomes a 404 rather than a 200 with an empty list.
            if(!Data.Any())
            {
                response.StatusCode = 404;
                response.Message = "Teams not found.";
                return response;
            }

            response.StatusCode = 200;
            response.Message = "Teams feteched successfully.";
            response.Data = Data;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            // The inner exception's message is reported when there is one, otherwise the outer
            // message.
            response.Message = ex.InnerException?.Message ?? ex.Message;
        }
        
        return response;
    }

    /// <summary>
    /// Unlike GetAllTeamsRepository, this lookup filters only by pipeline id and does not check the
    /// caller.
    /// </summary>
    public async Task<ResponseType> GetPipelineRepository(Guid pipelineId){
        ResponseType response = new ResponseType();

        try
        {
            // AsSplitQuery loads the boards, teams and users collections in separate SQL queries
            // instead of one join. A single join would return one row per combination, so 5
            // boards, 3 teams and 4 users would yield 60 rows.
            var Data = await _context.Pipelines
                                        .AsNoTracking()
                                        .Include(p => p.Boards)
                                        .Include(p => p.PipelineTeams)   
                                        .ThenInclude(pt => pt.Team)        
                                        .Where(p => p.Id == pipelineId)
                                        .Select(p => new Wood<Guid,string,List<Pee<Guid, string, int, string>> ,List<Guid>,List<Guid>>(
                                            p.Id,
                                            p.Name,
                                            p.Boards.Select(b => new Pee<Guid, string, int, string>(
                                                b.Id,
                                                b.Name,
                                                b.Index,
                                                b.Color
                                            )).OrderBy(pb => pb.index).ToList(),
                                            p.PipelineTeams.Select(pt => pt.TeamId).ToList(),
                                            p.PipelineUsers.Select(pt => pt.UserId).ToList()
                                            
                                        ))
                                        .AsSplitQuery()
                                        .FirstOrDefaultAsync();

            // FirstOrDefaultAsync returns null when no pipeline has this id.
            if(Data == null){
                response.StatusCode = 404;
                response.Message = "Pipeline not found.";
                return response;
            }

            response.StatusCode = 200;
            response.Message = "Pipeline fetched successfully.";
            response.Data = Data;
        }
        catch (Exception ex)
        {
            response.StatusCode = 500;
            response.Message = ex.InnerException?.Message ?? ex.Message;
        }
        
        return response;
    }
}
