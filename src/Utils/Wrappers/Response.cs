/*
 * Generic response wrapper carrying data plus paging counters and flags.
 */
namespace syreren.Utils.Wrappers
{
    public class Response<T>
    {
        public Response() { }
        /// <summary>
        /// Only Data takes a new value here; the paging members keep their defaults, zero and
        /// false.
        /// </summary>
        public Response(T data)
        {
            Data = data;
            PageSize = PageSize;
            TotalCount = TotalCount;
            TotalPages = TotalPages;
            HasPrevious = HasPrevious;
            HasNext = HasNext;
        }
        public T? Data { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public bool HasPrevious { get; set; }
        public bool HasNext { get; set; }
    }
}
