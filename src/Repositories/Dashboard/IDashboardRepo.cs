namespace syreren.Repositories.Dashboard
{
    // Nothing calls the dashboard repository yet, so its interface has no members.
    public interface IDashboardRepo
    {
    }
}
