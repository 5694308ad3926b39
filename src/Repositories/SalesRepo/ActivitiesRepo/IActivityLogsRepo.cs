using syreren.Utils.ResponseTypes;

namespace syreren.Repositories.SalesRepo.ActivitiesRepo
{
    public interface IActivityLogsRepo
    {
        Task CreateActivityLog(Guid userId, Guid activityId, string text);
        Task<ResponseType> GetLogs(Guid activityId);
    }
}
