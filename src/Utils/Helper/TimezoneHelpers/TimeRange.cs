namespace syreren.Utils.Helper.TimezoneHelpers
{
    public static class TimeRange
    {
        /// <summary>True when date lies in [start, end], both bounds included.</summary>
        public static bool IsWithinDateRange(this DateTime date, DateTime start, DateTime end) => date >= start && date <= end;
    }
}
