using syreren.DTO.Pagination;

namespace syreren.DTO.Sales.PipelineDto
{
    /// <summary>
    /// Page of the deals of one board.
    /// </summary>
    public class DealFilterEntity : PaginationFilter
    {
    }
}
