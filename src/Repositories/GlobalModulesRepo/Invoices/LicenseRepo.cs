using syreren.DTO.Global;
using syreren.DTO.Global.InvoicesDto;
using syreren.DTO.Pagination;
using syreren.Utils.Enums;
using syreren.Utils.Helper;
using syreren.Utils.JWT;
using syreren.Utils.ResponseTypes;
using syreren.Utils.StorageUtils;
using Google.Apis.Storage.v1.Data;
using static syreren.Utils.Enums.OrganizationEnums;

namespace syreren.Repositories.GlobalModulesRepo.Invoices
{
    /// <summary>
    /// Declares no members, so this class supplies no license operations of its own.
    /// </summary>
    public class LicenseRepo: ILicenseRepo
    {
    }
}
