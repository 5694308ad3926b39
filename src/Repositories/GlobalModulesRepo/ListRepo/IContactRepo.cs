namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public interface IContactRepo
    {
        Task CreatContactLog(Guid authUserId, Guid contactId, string text);
    }
}
