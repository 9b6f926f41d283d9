namespace ApiServer;

public static class FundRequestsApi
{
    // Fund requests and their bills.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
