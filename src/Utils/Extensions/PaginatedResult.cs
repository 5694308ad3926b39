using syreren.DTO.Pagination;
using Microsoft.EntityFrameworkCore;

namespace syreren.Utils.Extensions
{
    /// <summary>
    /// One page of a list with the total count and where the page stands.
    /// </summary>
    public class PaginatedResult<T>
    {
        public List<T> Data { get; set; }
        public int Count { get; set; }
        public PaginationData Pagination { get; set; }

        public PaginatedResult()
        {
        }

        public PaginatedResult(List<T> data, int count, int pageNumber, int pageSize)
        {
            Data = data;
            Count = count;
            Pagination = new PaginationData
            {
                HasNext = pageNumber * pageSize < count,
                HasPrevious = pageNumber > 1,
                CurrentPage = pageNumber,
                TotalCount = count,
                TotalPages = pageSize > 0 ? (int)Math.Ceiling(count / (double)pageSize) : 0
            };
        }
    }

    public static class QueryableExtensions
    {
        /// <summary>
        /// Counts the query, then reads the 1-based page pageNumber of pageSize rows.
        /// </summary>
        public static async Task<PaginatedResult<T>> ToPageAsync<T>(this IQueryable<T> query, int pageSize, int pageNumber)
        {
            var filter = new PaginationFilter(pageNumber, pageSize);
            var count = await query.CountAsync();
            var data = await query.Skip((filter.PageNumber - 1) * filter.PageSize).Take(filter.PageSize).ToListAsync();
            return new PaginatedResult<T>(data, count, filter.PageNumber, filter.PageSize);
        }
    }
}
