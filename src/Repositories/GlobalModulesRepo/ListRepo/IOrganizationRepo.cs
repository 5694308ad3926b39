namespace syreren.Repositories.GlobalModulesRepo.ListRepo
{
    public interface IOrganizationRepo
    {
        Task CreatOrganizationtLog(Guid authUserId, Guid organizationId, string text);
    }
}
