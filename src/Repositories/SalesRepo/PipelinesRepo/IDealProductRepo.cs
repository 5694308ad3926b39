using syreren.DTO.Pagination;
using syreren.DTO.Sales.ProductDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IDealProductRepo
    {
        Task<ResponseType> GetProductsList(Guid pipelineId, string? search);
        Task<ResponseType> GetProducts(Guid dealId, PaginationFilter paginationFilter, string search, string order, string sortBy);
        Task<ResponseType> AddProductInDeal(AddProductInDealDto dto);
        Task<ResponseType> CreateDealProduct(CreateProductInDealDto dto);
        Task<ResponseType> UpdateDealProduct(Guid Id, UpdateProductInDealDto dto);
        Task<ResponseType> DeleteProduct(Guid Id, Guid DealId);
    }
}
