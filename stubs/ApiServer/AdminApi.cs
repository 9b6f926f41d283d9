namespace ApiServer;

public static class AdminApi
{
    // Service admin: summary, analytics, tickets, errors, users.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
