using syreren.DTO.Sales.PipelineDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IPipelineBoardRepo
    {
        Task<ResponseType> GetPipelineBoards(Guid id);
        Task<ResponseType> GetBoardAsync(Guid id);
        Task<ResponseType> UpdateBoard(Guid id, PipelineBoardUpdateDto pipelineBoardUpdateDto);
        Task<ResponseType> DeleteBoard(Guid id);
    }
}
