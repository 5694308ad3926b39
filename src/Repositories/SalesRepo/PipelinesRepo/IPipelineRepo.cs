using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Request;
using syreren.DTO.Sales.PipelineDto.BoardsDto.Response;
using syreren.Utils.Enums;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IPipelineRepo
    {
        Task<ResponseType> GetPipelines();
        Task<ResponseType> GetPipelineDetails(Guid pipelineId);
        Task<DynamicResponseType<PiplelineDisplayTypeResponse>> GetPipelineById(Guid pipelineId, PaginationFilter paginationFilter, string displayType, string activityType, DealFilterBy? filter = null, string? order = null, string? sortBy = null, string? searchBy = null, string? searchQuery = null);
        Task<ResponseType> GetActivitiesCountAsync(Guid pipelineId, DealFilterBy? filter);
        Task<ResponseType> PipeLineTeamsDDL(Guid pipelineId);
        Task<ResponseType> CreatePipelineAsync(PipelineCreateDto pipelineDto);
        Task<ResponseType> UpdatePipeline(UpdatePipelineDto updatePipelineDto);
        Task<ResponseType> DeletePipelineAsync(Guid Id);
        Task<ResponseType> ClonePipelineAsync(Guid pipelineId);
        Task<ResponseType> PinUnpinPipeline(pinDto pinDto);
        Task<ResponseType> UpdatePipelineIndex(Guid pipelineId, int index);
        Task<ResponseType> UpdateBoard(UpdateBoardDto dto);
        Task<ResponseType> DeleteBoard(DeleteBoardDto dto);
        Task<ResponseType> CloneBoard(CloneBoardDto dto);
        Task<DynamicResponseType<UpdatePipelineBoardPositionResponse>> UpdatePipelineBoardPosition(UpdatePipelineBoardPositionRequestDto updatePipelineBoardPositionRequestDto, Guid pipelineId);
    }
}
