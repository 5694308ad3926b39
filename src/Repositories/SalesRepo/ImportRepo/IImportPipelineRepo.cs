using syreren.DTO.Sales;
using syreren.DTO.Sales.ImportDto;
using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ImportRepo
{
    public interface IImportPipelineRepo
    {
        Task<ResponseType> GetPipelineListAsync();
        Task<ResponseType> GetPipelineDealListAsync(DealImportDealListRequest request);
        Task<ResponseType> UploadDealFileAsync(UploadDealFileRequest request);
        Task<byte[]?> DownloadDealSampleFileAsync(Guid pipelineId);
        Task<ResponseType> UploadOrganizationFileAsync(UploadOrganizationFileRequest request);
        Task<ResponseType> UploadContactFileAsync(UploadContactFileRequest request);
        Task<ResponseType> UploadActivityFileAsync(UploadActivityFileRequest request);
        Task<ResponseType> UploadPipelineFileAsync(UploadPipelineFileRequest request);
    }
}
