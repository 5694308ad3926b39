namespace syreren.Constants
{
    /// <summary>
    /// Status codes the deal pieces name.
    /// </summary>
    public static class SyreRenConstants
    {
        public const int Status200Success = 200;
    }
}
