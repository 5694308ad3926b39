using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealType;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IDealTypeRepo
    {
        Task<ResponseType> GetDDL();
        Task<ResponseType> GetAll(PaginationFilter paginationFilter, string? search, string order, string sortBy);
        Task<ResponseType> Add(AddOrUpdateDealTypeDto dto);
        Task<ResponseType> Update(Guid Id, AddOrUpdateDealTypeDto dto);
        Task<ResponseType> Delete(Guid Id);
    }
}
