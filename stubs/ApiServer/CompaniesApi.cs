namespace ApiServer;

public static class CompaniesApi
{
    // Companies, members, roles, invites, storage, audit log.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
