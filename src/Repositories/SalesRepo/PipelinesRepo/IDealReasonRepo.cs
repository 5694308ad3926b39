using syreren.DTO.Sales.PipelineDto.DealReasonDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IDealReasonRepo
    {
        Task<ResponseType> AddDealReason(AddDealReasonDto dto);
        Task<ResponseType> UpdateDealReason(AddDealReasonDto dto);
    }
}
