using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.PipelinesRepo
{
    public interface IDealLogRepo
    {
        Task CreatDealLog(Guid userId, Guid dealId, string recordNote);
        Task<ResponseType> GetLogs(Guid dealId);
    }
}
