using syreren.DTO.Pagination;
using syreren.DTO.Sales.PipelineDto.DealNoteDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Services.Sales.Pipelines
{
    public interface IDealNoteService
    {
        Task<ResponseType> AddNote(AddDealNoteDto dto);
        Task<ResponseType> EditNote(Guid Id, UpdateDealNoteDto dto);
        Task<ResponseType> GetNotes(Guid dealId, PaginationFilter paginationFilter, string? search, string? order, string? sortBy);
        Task<ResponseType> DeleteNote(Guid Id);
    }
}
