namespace ApiServer;

public static class SupportApi
{
    // Support tickets and training.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
