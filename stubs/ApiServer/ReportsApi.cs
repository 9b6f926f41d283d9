namespace ApiServer;

public static class ReportsApi
{
    // Profitability, owner, P&L and salary reports.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
