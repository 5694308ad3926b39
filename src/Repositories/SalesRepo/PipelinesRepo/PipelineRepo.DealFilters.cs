/*
 * Narrows a pipeline's deal query by closing-date window or by ownership, and tallies activity
 * counts for a pipeline. ApplyDealFilterBy converts loaded closing dates to the caller's token
 * timezone, then stacks Where clauses onto the query for the chosen filter.
 * CalculateActivityCounts flattens activities from boards not named "Won" or "Loss", converts
 * their dates the same way, and counts today's and overdue activities plus deals without any
 * activity.
 */
using System.Text.Json;
using AutoMapper;
using syreren.Configurations;
using syreren.DTO;
using syreren.DTO.Sales;
using syreren.Migrations;
using syreren.Models;
using syreren.Services;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.Helper.TimezoneHelpers;
using PipelineDto = syreren.DTO.Sales.PipelineDto;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;


namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public partial class PipelineRepo : IPipelineRepo
    {

        private async Task<IQueryable<Deal>> ApplyDealFilterBy(IQueryable<Deal> deals, DealFilterBy? filter, Guid userId, Guid parentId)
        {
            // Runs the query immediately, loading every deal with a closing date, and overwrites
            // each loaded ClosingDate with local time in the timezone read from the token.
            deals.Where(d => d.ClosingDate != null).ToList().ForEach(d => d.ClosingDate = _timezoneHelper.ConvertToLocalTime(d.ClosingDate, _jwt.ExtractTimezone()));


            
            // Window bounds come from the server clock. On 15 March, next month runs 1 April to 30
            // April (start plus one month, minus one day), and this month runs 1 March to 31
            // March.
            var nextMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddMonths(1);
            var nextMonthEnd = nextMonthStart.AddMonths(1).AddDays(-1);

            var thisMonthStart = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            var thisMonthEnd = thisMonthStart.AddMonths(1).AddDays(-1);

            // A null filter and All both return the query unchanged.
            if (filter.HasValue)
            {
                switch (filter.Value)
                {
                    case DealFilterBy.All:
                        break;

                    case DealFilterBy.ClosingNextMonth:
                        deals = deals.Where(d =>
                            d.ClosingDate.Date >= nextMonthStart.Date &&
                            d.ClosingDate.Date <= nextMonthEnd.Date);
                        break;

                    case DealFilterBy.ClosingThisMonth:
                        deals = deals.Where(d =>
                            d.ClosingDate.Date >= thisMonthStart.Date &&
                            d.ClosingDate.Date <= thisMonthEnd.Date);
                        break;

                    case DealFilterBy.MyDeals:
                        // When the caller is the parent account, only deals whose UserId is the
                        // parent match. Otherwise a deal matches if the user is assigned directly
                        // or through any of their teams.
                        if (userId == parentId)
                        {
                            deals = deals.Where(d => d.UserId == parentId);
                        }
                        else
                        {
                            // Team ids are loaded as a list first so Contains can be used inside
                            // the deal predicate. With no teams, only direct assignment matches.
                            var TeamIds = await _context.UserTeams
                                .Where(x => x.UserId == userId)
                                .Select(x => x.TeamId)
                                .ToListAsync();
                            deals = deals.Where(d => d.DealUsers.Any(du => du.UserId == userId) || d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId)));

                        }
                        break;

                    // Same ownership rule as MyDeals, combined with the next-month closing window.
                    case DealFilterBy.MyDealsClosingNextMonth:
                        if (userId == parentId)
                        {
                            deals = deals.Where(d =>
                            d.UserId == parentId &&
                            d.ClosingDate.Date >= nextMonthStart.Date && d.ClosingDate.Date <= nextMonthEnd.Date);
                        }
                        else
                        {
                            var TeamIds = await _context.UserTeams
                                .Where(x => x.UserId == userId)
                                .Select(x => x.TeamId)
                                .ToListAsync();

                            deals = deals.Where(d =>
                                (d.DealUsers.Any(du => du.UserId == userId) ||
                                d.DealTeams.Any(dt => TeamIds.Contains(dt.TeamId))) &&
                                d.ClosingDate.Date >= nextMonthStart.Date && d.ClosingDate.Date <= nextMonthEnd.Date
                            );
                        }

                        break;
                }
            }



            return deals;
        }

        private PipelineDto.ActivitiesCountsDto CalculateActivityCounts(Pipeline currentPipeline, IQueryable<Deal> filteredDeals)
        {
            var boards = new List<Activity>();

            // A pipeline with children takes activities only from its children's boards, not from
            // its own boards.
            if (!currentPipeline.Children.Any())
            {
                boards = currentPipeline.Boards
                .Where(b => b.Name != "Won" && b.Name != "Loss")
                .SelectMany(b => b.Deals
                .SelectMany(d => d.Activities)).ToList();
            }
            else
            {
                boards = currentPipeline.Children
                .SelectMany(c => c.Boards)
                .Where(b => b.Name != "Won" && b.Name != "Loss")
                .SelectMany(b => b.Deals
                .SelectMany(d => d.Activities))
                .ToList();

            }
            // Converts each activity Date in place on the loaded entities before comparing it with
            // today.
            boards.ForEach(x => x.Date = _timezoneHelper.ConvertToLocalTime(x.Date, _jwt.ExtractTimezone()));


            var todays = boards.Count(x => x.Date.Date == DateTime.Today.Date);
            // Overdue means dated before today with no status or an Active status. Today's count
            // includes activities with any status.
            var overDue = boards.Count(x => x.Date.Date < DateTime.Today.Date && (x.ActivityStatus == null || x.ActivityStatus?.StatusType == ActivityStatusType.Active));
            // Unlike the two counts above, this one uses the filtered query rather than the
            // pipeline's boards.
            var without = filteredDeals.Count(d => !d.Activities.Any() && d.Board.Name != "Won" && d.Board.Name != "Loss");

            return new PipelineDto.ActivitiesCountsDto
            {
                Todays = todays,
                OverDue = overDue,
                Without = without
            };
        }

    }
}
