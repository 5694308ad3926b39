namespace syreren.Repositories.GlobalModulesRepo.Invoices
{
    // LicenseRepo is empty and has no caller, so its interface has no members.
    public interface ILicenseRepo
    {
    }
}
