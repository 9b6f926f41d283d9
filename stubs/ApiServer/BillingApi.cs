namespace ApiServer;

public static class BillingApi
{
    // Subscription plans, subscriptions, payments, storage add-ons.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
