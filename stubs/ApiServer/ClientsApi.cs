namespace ApiServer;

public static class ClientsApi
{
    // Clients and construction sites.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
