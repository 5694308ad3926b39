public static class Graph
{
    public static void MapIdentityAndGraph(this WebApplication app, string[] args)
    {
    }
}
