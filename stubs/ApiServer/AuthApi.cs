namespace ApiServer;

public static class AuthApi
{
    // Sign-in, registration, codes, profile, version check.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        api.MapPost("auth/login/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var user = store.FindUser(b["login"].Str());
            var deviceId = b["device_id"].Str();
            var deviceToken = b["device_token"].Str();
            var byDevice = deviceId != null && deviceToken != null ? store.DeviceUser(deviceId, deviceToken) : null;
            if (byDevice != null && (user == null || user["id"].Str() == byDevice["id"].Str()))
                user = byDevice;
            else if (user == null || !Store.CheckPassword(user, b["password"].Str()))
                return Fail(401, "Неверный логин или пароль.");
            return SignedIn(store, user, deviceId, byDevice == null);
        }).AllowAnonymous();
    }

    /// <summary>A failed sign-in answer: {"success":false,"error":...}.</summary>
    public static IResult Fail(int status, string error)
        => Results.Json(new JsonObject { ["success"] = false, ["error"] = error }, statusCode: status);

    /// <summary>The LoginResponse of a user: tokens, profile, companies and, with a device id, a device token.</summary>
    public static IResult SignedIn(Store store, JsonObject user, string? deviceId = null, bool newDeviceToken = true)
    {
        var id = user["id"].Str()!;
        var answer = new JsonObject
        {
            ["success"] = true,
            ["user"] = Store.Public(user),
            ["account"] = new JsonObject { ["id"] = id, ["is_active"] = user["is_active"]?.DeepClone() ?? true },
            ["tokens"] = new JsonObject { ["access"] = store.IssueToken(id), ["refresh"] = store.IssueToken(id) },
            ["companies"] = new JsonArray(store.CompaniesOf(id).Select(c => (JsonNode?)CompaniesApi.Out(store, store.Get("companies", c)!, id)).ToArray())
        };
        if (deviceId != null)
            answer["device"] = new JsonObject
            {
                ["device_id"] = deviceId,
                ["device_token"] = newDeviceToken ? store.IssueDeviceToken(id, deviceId) : null,
                ["created_token"] = newDeviceToken
            };
        return Results.Json(answer);
    }
}
