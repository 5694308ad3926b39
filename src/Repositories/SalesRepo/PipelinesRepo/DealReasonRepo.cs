/*
 * Records the reason a sales deal was moved, and lets the newest such record be changed.
 * AddDealReason looks up the deal's board name, the reason title and the remark text, writes an
 * HTML deal log entry through the deal log repository, then saves a new DealReason row.
 * UpdateDealReason rewrites the newest DealReason row for a deal. Both methods return a
 * ResponseType with a status code and message instead of throwing, and turn any exception into a
 * 500.
 */
using syreren.Configurations;
using syreren.Models;
using syreren.Repositories.SalesRepo.PipelinesRepo;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using System;
using System.Linq;
using System.Net;
using syreren.DTO.Sales.PipelineDto.DealLogDto;



namespace syreren.Repositories.SalesRepo.PipelinesRepo
{

    public class DealReasonRepo : IDealReasonRepo
    {
        private readonly DatabaseContext _context;
        private readonly IDealLogRepo _dealLogRepo;
        private readonly IJwtToken _jwt;

        public DealReasonRepo(DatabaseContext _context , IDealLogRepo _dealLogRepo, IJwtToken _jwt)
        {
            this._context = _context;
            this._dealLogRepo = _dealLogRepo;
            this._jwt = _jwt;
        }
        public async Task<ResponseType> AddDealReason(AddDealReasonDto dto)
        {
            ResponseType response = new ResponseType();

            try
            {

                Guid userId = this._jwt.ExtractUserId();
                // If no deal matches, deal is null and the board lookup on the next line throws
                // NullReferenceException, which the catch turns into a 500 response.
                var deal = await _context.Deals.Where(query=>query.Id==dto.DealId).FirstOrDefaultAsync();
                string toBoardName = await _context.Boards.Where(b => b.Id == deal.BoardId).Select(b => b.Name).FirstOrDefaultAsync();
                var reason = await _context.Reasons.Where(query=>query.Id==dto.ReasonId).Select(query=>query.Title).FirstOrDefaultAsync();
                // A missing reason or remark gives null here. WebUtility.HtmlEncode returns null
                // for null, and interpolating null leaves that part of the log empty.
                var remarks = await _context.ReasonRemarks.Where(query=>query.Id==dto.ReasonRemarkId).Select(query=>query.Remarks).FirstOrDefaultAsync();



                // Each looked-up value is HTML-encoded so that any markup characters in board
                // names, reason titles or remarks show as text inside the log's HTML rather than
                // as tags.
                string log = $@"<div>
    Deal move to <br />
    <div></div>
    <span style=""display: inline-block; background-color: #9c9c9c; color: white; padding: 4px 8px; border-radius: 4px; font-size: 12px; font-weight: 500;"">
        Type
    </span>
    <strong>{WebUtility.HtmlEncode(toBoardName)}</strong>
</div>

<div>
    <span style=""display: inline-block; background-color: #66a409; color: white; padding: 4px 8px; border-radius: 4px; font-size: 12px; margin-top: 5px;"">
        Reason
    </span>
    <strong>{WebUtility.HtmlEncode(reason)}</strong>
</div>

<div>
    <span style=""display: inline-block; background-color: #ff9800; color: white; padding: 4px 8px; border-radius: 4px; font-size: 12px; margin-top: 5px;"">
        Remarks
    </span>
    <strong>{WebUtility.HtmlEncode(remarks)}</strong>
</div>";

                // The log call runs before the DealReason row is added, so a failure in the
                // SaveChangesAsync below still leaves whatever this call stored.
                await _dealLogRepo.CreatDealLog(userId, dto.DealId, log);

                DealReason dealReason = new DealReason()
                {
                    DealId = dto.DealId,
                    ReasonId = dto.ReasonId,
                    ReasonRemarkId = dto.ReasonRemarkId
                };

                _context.DealReasons.Add(dealReason);
                await _context.SaveChangesAsync();

                response.StatusCode = 200;
                response.Message = "Deal Reason Added Successfully.";

                return response;


            }
            catch (Exception ex)
            {

                response.StatusCode = 500;
                // Entity Framework wraps database errors in an exception whose inner exception
                // holds the database's own message. That message is returned when present;
                // otherwise the outer one is used.
                response.Message = ex.InnerException?.Message ?? ex.Message;

                return response;

            }
        }

        public async Task<ResponseType> UpdateDealReason(AddDealReasonDto dto)
        {

            ResponseType response = new ResponseType();

            try
            {


                // AddDealReason adds a new row on every call, so a deal can have several rows.
                // The latest one, which the deal views show, is changed here.
                var dealReason = await _context.DealReasons.Where(x=>x.DealId==dto.DealId).OrderByDescending(x=>x.CreatedAt).FirstOrDefaultAsync();

                // A deal that has never had a reason added gets 404 rather than having a row
                // created here.
                if (dealReason is null)
                {

                    response.StatusCode = 404;
                    response.Message = "No deal reason found!";

                    return response;

                }

                dealReason.ReasonId = dto.ReasonId;
                dealReason.ReasonRemarkId = dto.ReasonRemarkId;
                // This is the same DealId the row was found by, so the deal link stays unchanged.
                dealReason.DealId = dto.DealId;

                // Update marks every property of the entity as modified, so all columns are
                // written, not only the two reassigned ones.
                _context.DealReasons.Update(dealReason);
                await _context.SaveChangesAsync();


                response.StatusCode = 200;
                response.Message = "Deal reason updated Successfully.";

                return response;



            }catch (Exception ex)
            {

                response.StatusCode = 500;
                response.Message = ex.InnerException?.Message ?? ex.Message;

                return response;

            }

        }
    }
}
