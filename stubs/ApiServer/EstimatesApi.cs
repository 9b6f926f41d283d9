namespace ApiServer;

public static class EstimatesApi
{
    // Estimates, their items, comments and templates.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
