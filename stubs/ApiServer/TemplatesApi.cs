namespace ApiServer;

public static class TemplatesApi
{
    // Estimate template categories and templates, estimate from template.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
