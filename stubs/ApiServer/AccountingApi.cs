namespace ApiServer;

public static class AccountingApi
{
    // Accounts, articles, incomes, expenses, transfers.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
