/*
 * Returns the active users and teams the caller can see, each as an id and name pair sorted by
 * name, wrapped in a ResponseType. The caller's id comes from the JWT and is compared with the
 * parent id looked up for it. A parent account sees every active user under it and every team it
 * owns. Any other account sees only its own teams and the active members of those teams. Both
 * lists empty gives 404, and any exception gives 500.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Threading.Tasks;
using AutoMapper;
using Azure.Core;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Graph;
using Microsoft.IdentityModel.Tokens;
using MimeKit;
using Serilog;
using static Program;
namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public partial class ActivityRepo : IActivitiesRepo
    {    
        public async Task<ResponseType> GetUsersTeams()
        {
            var response = new ResponseType();
            try
            {
                Guid userId = jwt.ExtractUserId();
                // Equality with userId marks the caller as the parent account, which picks the
                // branch below.
                Guid parentId = await new ExtractParentId(_context).GetParentIdAsync(userId);

                List<object> users = new List<object>();
                List<object> teams = new List<object>();

                if (userId == parentId)
                {
                    users= await _context.Users
                        .Where(u => u.ParentId == parentId && u.Status == "Active")
                        .Select(u => new
                        {
                            Id = u.Id,
                            Name = u.Name
                        })
                        .OrderBy(u => u.Name)
                        .ToListAsync<object>();

                    teams = await _context.Teams
                      .Where(x => x.UserId == parentId)
                      .Select(t => new
                      {
                          Id = t.Id,
                          Name = t.Name
                      })
                      .OrderBy(u => u.Name)
                      .ToListAsync<object>();
                }
                else
                {
                    // The team ids are loaded first so the member query can filter on them with
                    // Contains. If the caller belongs to no team, both queries in this branch
                    // return empty lists.
                    List<Guid> teamIds = await _context.UserTeams
                        .Where(x => x.UserId == userId)
                        .Select(x => x.TeamId)
                        .ToListAsync();

                    // A user who shares several teams with the caller has one membership row per
                    // team, so Distinct keeps a single entry for each id and name pair.
                    users = await _context.UserTeams
                        .Include(x => x.User)
                        .Where(x => teamIds.Contains(x.TeamId) && x.User.Status == "Active")
                        .Select(x => new { Id = x.UserId, Name = x.User.Name })
                        .Distinct()
                        .OrderBy(u => u.Name)
                        .ToListAsync<object>();

                    teams = await _context.UserTeams
                        .Include(x => x.Team)
                        .Where(x => x.UserId == userId)
                        .Select(x => new { Id = x.TeamId, Name = x.Team.Name })
                        .OrderBy(u => u.Name)
                        .ToListAsync<object>();
                }

                // This is 404 only when both lists are empty. If either list has items, the result
                // is 200 and the other list is sent empty.
                if (!users.Any() && !teams.Any())
                {
                    response.StatusCode = 404;
                    response.Message = "No users or teams found!";
                    return response;
                }

                response.StatusCode = 200;
                response.Message = "Users and teams fetched successfully.";
                response.Data = new
                {
                    Users =  users,
                    Teams = teams
                };
                return response;
            }
            catch (Exception ex)
            {
                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;
                return response;
            }
        }
    }
}
