namespace syreren.DTO
{
    /// <summary>
    /// Activities in one of two views: the status columns ("grid") or one page of rows ("table").
    /// </summary>
    public class ActivityDisplayTypeResponse
    {
        public object ResponseGrid { get; set; }
        public object ResponseTable { get; set; }
    }

    public class ActivityTableResponse
    {
        public bool HasNext { get; set; }
        public bool HasPrevious { get; set; }
        public int CurrentPage { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }
        public int TotalPages { get; set; }
        public object Data { get; set; }
    }
}
