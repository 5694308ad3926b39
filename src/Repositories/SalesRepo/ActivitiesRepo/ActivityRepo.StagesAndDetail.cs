/*
 * Reads activity statuses and the detail of one activity, scoped to the id that the calling user
 * resolves to. Both methods take the user id from the token, turn it into a parent id through
 * ExtractParentId, and filter rows by that parent id rather than by the caller's own id. Queries
 * run without change tracking and are projected into DTOs inside the database query. Any exception
 * is caught and returned as a 500 response carrying the message of the first inner exception, or
 * of the exception itself.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using Azure.Core;
using syreren.Data;
using syreren.DTO;
using syreren.Extensions;
using syreren.Models;
using syreren.Utils;
using syreren.Utils.Extensions;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using MimeKit.Tnef;
using Newtonsoft.Json;
using Pathoschild.Http.Client;
using Serilog;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo : IActivitiesRepo
    {
        // Get Activity stages
        public async Task<DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>> GetActivityStagesAsync(
            RequestModel requestModel
        )
        {
            try
            {
                Guid userId = jwt.ExtractUserId();
                ExtractParentId parentType = new ExtractParentId(context);
                Guid parentId = await parentType.GetParentIdAsync(userId);

                // Statuses are matched on the parent id, so the caller receives the status list
                // stored under that parent rather than under their own user id.
                var statuses = context.ActivityStatuses.AsNoTracking().Where(a => a.UserId == parentId);

                var select = statuses.Select(
                    a => new ActivitiesStatusDto
                    {
                        Id = a.Id,
                        Name = a.Name,
                        NameKey = a.NameKey,
                        UserId = a.UserId
                    }
                );

                // Ordering must come before ApplyPagination so that page boundaries stay the same
                // from one request to the next.
                var data = await select.OrderByDescending(a => a.Id).ApplyPagination(requestModel);

                DynamicResponseType<PaginatedResult<ActivitiesStatusDto>> response = new DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>
                {
                    StatusCode = 200,
                    Message = "Activities status loaded successfully",
                    Data = data,
                };

                return response;
            }
            catch (Exception ex)
            {
                // Data is left unset on failure, and only one level of InnerException is read for
                // the message.
                DynamicResponseType<PaginatedResult<ActivitiesStatusDto>> response = new DynamicResponseType<PaginatedResult<ActivitiesStatusDto>>
                {
                    StatusCode = 500,
                    Message = ex.InnerException?.Message ?? ex.Message
                };

                return response;
            }
        }

        public async Task<ResponseType> GetActivityDetailAsync(Guid activityId)
        {
            ResponseType response = new ResponseType();
            try
            {
                Guid userId = jwt.ExtractUserId();
                ExtractParentId parentType = new ExtractParentId(context);
                Guid parentId = await parentType.GetParentIdAsync(userId);

                var activities = context.Activities
                                .AsNoTracking()
                                .Include(a => a.ActivityType)
                                .Include(a => a.User)
                                .Include(a => a.ActivityUsers)
                                    .ThenInclude(a => a.User)
                                .Include(a => a.ActivityStatus);

                // Both conditions must hold, so an activity id that exists under a different
                // parent yields no row, exactly as an unknown id does.
                var select = activities.Where(a => a.UserId == parentId && a.Id == activityId).Select(
                    a => new GetActivityDto
                    {
                        Id = a.Id,
                        DealId = a.DealId.GetValueOrDefault(),
                        UserName = a.User.Name,
                        Name = a.Name,
                        AssignedTo = a.ActivityUsers.Select(au => new { id = au.UserId, name = au.User.Name}),
                        Priority = a.Priority.ToString(),
                        ActivityType = new { id = a.ActivityType.Id, name = a.ActivityType.Name},
                        ActivityStatus = new { id = a.ActivityStatus.Id, name = a.ActivityStatus.Name},
                        ExpectedOutCome = a.ExpectedOutcome,
                        Date = a.Date,
                        StartTime = a.StartTime,
                        EndTime = a.EndTime,
                        Description = a.Description,
                    }
                );

            // FirstOrDefaultAsync returns null when no row matches, and the response below still
            // reports 200 with null Data.
            GetActivityDto data = await select.FirstOrDefaultAsync();

                response.Data = data;
                response.StatusCode = 200;
                response.Message = "Activity details retrieved successfully!";
            }
            catch (Exception ex)
            {
                // The response object is created before the try block, so a failure returns it
                // with Data still null.
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
            }
            return response;
        }
    }
}
