using syreren.Configurations;

namespace syreren.Utils.Helper.TimezoneHelpers
{
    public interface ITimezoneHelper
    {
        DateTime ConvertToLocalTime(DateTime utcTime, string timeZone);
        DateTime ConvertToUtc(DateTime localTime, string timeZone);
        DateTime GetClientLocalTime(DatabaseContext context, Guid userId);
    }
}
