/*
 * Declares LicenseRepo as implementing ILicenseRepo, with no members of its own.
 */
namespace syreren.Repositories.GlobalModulesRepo.Invoices
{
    public class LicenseRepo: ILicenseRepo
    {
    }
}
