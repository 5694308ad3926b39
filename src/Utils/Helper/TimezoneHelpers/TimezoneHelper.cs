using syreren.Configurations;
using syreren.Models;
using syreren.Utils.TimeZone;
using TimeZoneConverter;

namespace syreren.Utils.Helper.TimezoneHelpers
{
    public class TimezoneHelper : ITimezoneHelper
    {
        public DateTime ConvertToLocalTime(DateTime utcTime, string timeZone)
        {
            return TimeZoneHelper.GetLocalDateTime(DateTime.SpecifyKind(utcTime, DateTimeKind.Utc), timeZone);
        }

        public DateTime ConvertToUtc(DateTime localTime, string timeZone)
        {
            if (string.IsNullOrEmpty(timeZone) || !TZConvert.TryGetTimeZoneInfo(timeZone, out var zone))
            {
                return localTime;
            }
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(localTime, DateTimeKind.Unspecified), zone);
        }

        public DateTime GetClientLocalTime(DatabaseContext context, Guid userId)
        {
            var timeZone = context.UserSettings.Where(s => s.UserId == userId).Select(s => s.TimeZone).FirstOrDefault();
            return ConvertToLocalTime(DateTime.UtcNow, timeZone);
        }
    }

    public static class TimezoneHelpers
    {
        /// <summary>
        /// Fills the formatted creation and update dates in the user's time zone and formats.
        /// </summary>
        public static void ConvertDatesToLocalTime<T>(this List<T> items, ITimezoneHelper timezoneHelper, string timeZone, string dateFormat, string timeFormat) where T : BaseModel
        {
            foreach (var item in items)
            {
                item.FormattedCreatedAt = timezoneHelper.ConvertToLocalTime(item.CreatedAt, timeZone).ToString($"{dateFormat} {timeFormat}");
                item.FormattedUpdatedAt = timezoneHelper.ConvertToLocalTime(item.UpdatedAt, timeZone).ToString($"{dateFormat} {timeFormat}");
            }
        }
    }
}
