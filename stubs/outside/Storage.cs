public static class Storage
{
    public static void MapStorage(this WebApplication app)
    {
    }
}
