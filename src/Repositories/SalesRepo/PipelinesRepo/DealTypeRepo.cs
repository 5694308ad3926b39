/*
 * Manages the deal types of the signed-in user's account: adding, renaming, deleting, listing with
 * search, sorting and paging, and returning an Id/Label list. Each method reads the user id from
 * the JWT and passes it to ExtractParentId.GetParentIdAsync. The resulting id is stored as UserId
 * on new deal types and filters every query, so all users that resolve to the same parent id share
 * one set of names. Outcomes come back as ResponseType values with an HTTP-style status code, and
 * any exception becomes a 500.
 */
using syreren.Configurations;
using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealType;
using syreren.Models;
using syreren.Utils.Helper;
using syreren.Utils.ResponseTypes;
using syreren.Utils.TokenClaims;
using syreren.Utils.Helper.TimezoneHelpers;
using Microsoft.EntityFrameworkCore;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public class DealTypeRepo : IDealTypeRepo
    {
        private readonly DatabaseContext _dbContext;
        private readonly IJwtToken _jwt;
        private readonly ITimezoneHelper _timezoneHelper;
        /// <summary>
        /// The JWT service supplies the user id and, for GetAll, the timezone and the date and time
        /// formats; the timezone helper is used only by GetAll.
        /// </summary>
        public DealTypeRepo(DatabaseContext _dbContext, IJwtToken _jwt, ITimezoneHelper _timezoneHelper)
        {
            this._dbContext = _dbContext;
            this._jwt = _jwt;
            this._timezoneHelper = _timezoneHelper;
        }

        public async Task<ResponseType> Add(AddOrUpdateDealTypeDto dto)
        {
            try
            {
                Guid userId = _jwt.ExtractUserId();
                ExtractParentId ExtractParentId = new(_dbContext);
                Guid parentId = await ExtractParentId.GetParentIdAsync(userId);

                // Both sides are lowered, so "Retail" and "retail" clash. Only deal types under
                // the same parent id are checked, so two parents can each hold the same name.
                if (await _dbContext.DealTypes.AnyAsync(et => et.UserId == parentId && et.Name.ToLower() == dto.Name.ToLower()))
                {
                    return new ResponseType { StatusCode = 409, Message = "Deal Type with this name already exist. Please choose another Name." };
                }

                DealType newDealType = new()
                {
                    UserId = parentId,
                    Name = dto.Name
                };

                _dbContext.DealTypes.Add(newDealType);
                await _dbContext.SaveChangesAsync();

                return new ResponseType { StatusCode = 200, Message = "Deal Type saved sucessfully!" };
            }
            catch (Exception ex)
            {
                // Only one level of inner exception is read; when there is none, the outer message
                // is returned.
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> Update(Guid Id, AddOrUpdateDealTypeDto dto)
        {
            try
            {
                Guid userId = _jwt.ExtractUserId();
                ExtractParentId ExtractParentId = new(_dbContext);
                Guid parentId = await ExtractParentId.GetParentIdAsync(userId);

                // The row being renamed is excluded by Id, so changing only the casing of its own
                // name is allowed. This check runs before the lookup below, so an unknown Id whose
                // new name clashes gets 409, not 404.
                if (await _dbContext.DealTypes.AnyAsync(et => et.UserId == parentId && et.Id != Id && et.Name.ToLower() == dto.Name.ToLower()))
                {
                    return new ResponseType { StatusCode = 409, Message = "Deal Type with this name already exist. Please choose another Name." };
                }

                // Matching on both Id and parent id makes a deal type under another parent report
                // as not found.
                DealType? result = await _dbContext.DealTypes.Where(c => c.Id == Id && c.UserId == parentId).FirstOrDefaultAsync();
                if (result == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Deal Type not found." };
                }
                else
                {
                    result.Name = dto.Name;
                    result.UpdatedAt = DateTime.UtcNow;

                    _dbContext.DealTypes.Update(result);
                    await _dbContext.SaveChangesAsync();

                    return new ResponseType { StatusCode = 200, Message = "Deal Type updated successfully!" };
                }
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> Delete(Guid Id)
        {
            // The transaction is opened outside the try, so a failure to begin it propagates to
            // the caller instead of becoming a 500.
            var transaction = await _dbContext.Database.BeginTransactionAsync();
            try
            {
                Guid userId = _jwt.ExtractUserId();
                ExtractParentId ExtractParentId = new(_dbContext);
                Guid parentId = await ExtractParentId.GetParentIdAsync(userId);

                // Deals are included so the check below sees the deals linked to this type; a type
                // still used by any deal is refused with 409.
                DealType? DealType = await _dbContext.DealTypes.Include(d => d.Deals).FirstOrDefaultAsync(x => x.Id == Id && x.UserId == parentId);
                if (DealType == null)
                {
                    return new ResponseType { StatusCode = 404, Message = "Deal type not found!" };
                }

                if (DealType.Deals.Any())
                {
                    return new ResponseType { StatusCode = 409, Message = "Cannot delete this Deal Type, it is associated with some Deal." };
                }

                _dbContext.DealTypes.Remove(DealType);
                await _dbContext.SaveChangesAsync();

                await transaction.CommitAsync();
                return new ResponseType { StatusCode = 200, Message = "Deal Type deleted successfully." };
            }
            catch (Exception ex)
            {
                // Any exception from loading, saving or committing rolls the transaction back
                // before the 500 is returned.
                await transaction.RollbackAsync();
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetAll(PaginationFilter paginationFilter, string? search, string order, string sortBy)
        {
            try
            {
                PaginationFilter filter = new PaginationFilter(paginationFilter.PageNumber, paginationFilter.PageSize);
                Guid userId = _jwt.ExtractUserId();
                ExtractParentId ExtractParentId = new(_dbContext);
                Guid parentId = await ExtractParentId.GetParentIdAsync(userId);

                // Extract user's timezone and date/time format preferences
                string userTimezone = _jwt.ExtractTimezone();
                string userDateFormat = _jwt.ExtractDateFormat();
                string userTimeFormat = _jwt.ExtractTimeFormat();

                // All of the parent's deal types are loaded; search, sorting and paging below run
                // in memory on this list. AsNoTracking keeps the context from tracking these
                // entities, so the date conversion applied next is not written back by a later
                // save.
                List<DealType> dealTypes = await _dbContext.DealTypes.AsNoTracking().Where(et => et.UserId == parentId).ToListAsync();

                // Convert dates to user's local timezone
                dealTypes.ConvertDatesToLocalTime(_timezoneHelper, userTimezone, userDateFormat, userTimeFormat);

                var Datas = dealTypes.Select(et => new { et.Id, et.Name, CreatedDate = et.CreatedAt, et.UpdatedAt, et.FormattedCreatedAt, et.FormattedUpdatedAt }).ToList();

                // This check comes before the search, so 404 means the parent has no deal types at
                // all; a search matching nothing still returns 200 with empty Values and
                // TotalCount 0.
                if (Datas.Count == 0)
                {
                    return new ResponseType { StatusCode = 404, Message = "No deal types found!" };
                }

                if (!string.IsNullOrEmpty(search))
                {
                    // Case-insensitive substring match on Name.
                    Datas = Datas.Where(et => et.Name.ToLower().Contains(search.ToLower())).ToList();
                }

                // Sorting is skipped when order is empty or "none" in any casing. Otherwise "asc"
                // in any casing sorts ascending and any other value sorts descending. A null or
                // unrecognised sortBy matches no case and keeps the loaded order.
                if (!string.IsNullOrEmpty(order) && !string.Equals(order, "none", StringComparison.OrdinalIgnoreCase))
                {
                    switch (sortBy?.ToLower())
                    {
                        case "name":
                            Datas = order.ToLower() == "asc" ? Datas.OrderBy(dt => dt.Name).ToList() : Datas.OrderByDescending(dt => dt.Name).ToList();
                            break;
                        case "createddate":
                            Datas = order.ToLower() == "asc" ? Datas.OrderBy(dt => dt.CreatedDate).ToList() : Datas.OrderByDescending(dt => dt.CreatedDate).ToList();
                            break;
                    }
                }

                // Example: PageNumber 2 and PageSize 10 skip 10 items and take items 11 to 20.
                var PaginatedData = Datas.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize);

                // Totals count the searched list. With 25 matches and PageSize 10, page 2 has a
                // next page (20 < 25), a previous page (2 > 1), and PageCount is Ceiling(2.5) = 3.
                int totalRecords = Datas.Count;
                bool nextPage = filter.PageNumber * filter.PageSize < totalRecords;
                bool previousPage = filter.PageNumber > 1;

                double _pageCount = (double)totalRecords / filter.PageSize;
                int pageCount = Convert.ToInt32(Math.Ceiling(_pageCount));

                return new ResponseType
                {
                    StatusCode = 200,
                    Message = "Deal Types fetched successfully",
                    Data = new
                    {
                        Values = PaginatedData,
                        CurrentPage = filter.PageNumber,
                        filter.PageSize,
                        TotalCount = totalRecords,
                        PageCount = pageCount,
                        PreviousPage = previousPage,
                        NextPage = nextPage,
                    }
                };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }

        public async Task<ResponseType> GetDDL()
        {
            try
            {
                Guid userId = _jwt.ExtractUserId();
                ExtractParentId ExtractParentId = new(_dbContext);
                Guid parentId = await ExtractParentId.GetParentIdAsync(userId);

                // Only Id and Name are selected in the query, with Name returned under the key
                // Label.
                var data = await _dbContext.DealTypes.Where(a => a.UserId == parentId).Select(a => new { Id = a.Id, Label = a.Name }).ToArrayAsync();
                // An empty list gives 404 rather than 200 with an empty array.
                if (!data.Any())
                {
                    return new ResponseType { StatusCode = 404, Message = "No deal types found" };
                }
                
                return new ResponseType { StatusCode = 200, Message = "Data retrived successfully", Data = data };
            }
            catch (Exception ex)
            {
                return new ResponseType { StatusCode = 500, Message = ex.InnerException?.Message ?? ex.Message };
            }
        }
    }
}
