namespace syreren.Repositories.GlobalModulesRepo.SettingsRepo
{
    // Nothing calls the roles repository yet, so its interface has no members.
    public interface IRoleRepo
    {
    }
}
