namespace syreren.Utils.Helper.TimezoneHelpers
{
    /// <summary>
    /// Marks an entity whose dates are shown in the user's time zone.
    /// </summary>
    public interface ITimezoneAware
    {
    }
}
