namespace ApiServer;

public static class CatalogApi
{
    // Price database, units, resource types, document templates.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
