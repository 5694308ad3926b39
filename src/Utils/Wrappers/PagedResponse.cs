/*
 * Paging wrapper around a result.
 */
namespace syreren.Utils.Wrappers
{
    public class PagedResponse<T> : Response<T>
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public bool HasPrevious { get; set; }
        public bool HasNext { get; set; }
        /// <summary>
        /// Sets only data, page number and page size; total count, total pages and the
        /// previous/next flags stay at their defaults until assigned.
        /// </summary>
        public PagedResponse(T data, int pageNumber, int pageSize)
        {
            PageNumber = pageNumber;
            PageSize = pageSize;
            Data = data;
        }
    }
}
