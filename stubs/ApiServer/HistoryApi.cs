namespace ApiServer;

public static class HistoryApi
{
    // Client history.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
