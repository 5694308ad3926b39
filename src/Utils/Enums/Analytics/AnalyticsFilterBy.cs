namespace syreren.Utils.Enums.Analytics
{
    public enum AnalyticsFilterBy { Today, Yesterday, Week, LastWeek, Month, LastMonth, Quarter, LastQuarter }
}
