namespace syreren.Constants
{
    /// <summary>
    /// Status codes that DealRepo names.
    /// </summary>
    public static class SyreRenConstants
    {
        public const int Status200Success = 200;
    }
}
