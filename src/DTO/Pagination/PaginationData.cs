namespace syreren.DTO.Pagination
{
    /// <summary>
    /// Where a page stands in a paged list.
    /// </summary>
    public class PaginationData
    {
        public bool HasNext { get; set; }
        public bool HasPrevious { get; set; }
        public int CurrentPage { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
    }
}
