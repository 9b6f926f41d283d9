namespace ApiServer;

public static class AuthApi
{
    // Sign-in, registration, codes, profile, version check.
    public static void Map(RouteGroupBuilder api, Store store) { }
}
