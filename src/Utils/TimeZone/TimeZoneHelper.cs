using syreren.Utils.ResponseTypes;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Server.HttpSys;
using TimeZoneConverter;

namespace syreren.Utils.TimeZone
{
    /// <summary>
    /// Helper class for converting UTC time to user's local time based on their timezone.
    /// </summary>
    public static class TimeZoneHelper
    {
        /// <summary>
        /// Converts the UTC time to the local time based on the user's timezone.
        /// </summary>
        /// <param name="utcTime">The UTC time to be converted.</param>
        /// <param name="userTimeZone">The user's timezone in IANA format.</param>
        /// <returns>The converted local time.</returns>
        public static DateTime GetLocalDateTime(DateTime utcTime, string userTimeZone)
        {


            // Converts a UTC time into the user's zone and falls back to the unchanged UTC value
            // when the zone cannot be resolved.
            DateTime userLocalTime;
            try
            {

                // TZConvert resolves both IANA and Windows zone ids, so either form stored in a
                // setting works.
                TimeZoneInfo userTimeZoneInfo = TZConvert.GetTimeZoneInfo(userTimeZone);
                // Only zone lookup errors are caught below. An ArgumentException from
                // ConvertTimeFromUtc, raised when utcTime has Kind Local, reaches the caller.
                userLocalTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, userTimeZoneInfo);
            }
            catch (TimeZoneNotFoundException ex)
            {

                return utcTime;
            }
            catch (InvalidTimeZoneException ex)
            {

                return utcTime;
            }
            return userLocalTime;
        }

    }
}
