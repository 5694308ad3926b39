namespace syreren.Utils.Enums.Dashboard
{
    public enum DashboardFilterBy { Week, Month, Year }
}
