// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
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
            return Unverified(user) ?? SignedIn(store, user, deviceId, byDevice == null);
        }).AllowAnonymous();

        api.MapPost("auth/app/login/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var user = store.FindUser(b["email"].Str());
            if (user == null || !Store.CheckPassword(user, b["password"].Str())) return Fail(401, "Неверный email или пароль.");
            return Unverified(user) ?? SignedIn(store, user, b["device_id"].Str());
        }).AllowAnonymous();

        api.MapPost("auth/app/register/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var email = b["email"].Str()?.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Fail(400, "Укажите корректный email.");
            if (string.IsNullOrEmpty(b["password"].Str())) return Fail(400, "Укажите пароль.");
            if (store.FindUser(email) != null) return Fail(400, "Пользователь с таким email уже зарегистрирован.");
            store.Insert("users", new JsonObject
            {
                ["login"] = email, ["email"] = email, ["password"] = b["password"].Str(), ["first_name"] = b["first_name"].Str(),
                ["last_name"] = b["last_name"].Str(), ["phone"] = b["phone"].Str(), ["is_staff"] = false, ["is_active"] = true, ["email_verified"] = false
            });
            store.SendCode(email, "verify");
            return Ok("Код подтверждения отправлен на email.");
        }).AllowAnonymous();

        api.MapPost("auth/app/verify-email/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var user = store.FindUser(b["email"].Str());
            if (user == null || !store.TakeCode(user["email"].Str()!, "verify", b["code"].Str())) return Fail(400, "Неверный код подтверждения.");
            return SignedIn(store, store.Update("users", user["id"].Str()!, new JsonObject { ["email_verified"] = true })!);
        }).AllowAnonymous();

        api.MapPost("auth/app/resend-code/", async (HttpContext ctx) =>
        {
            var user = store.FindUser((await Res.Body(ctx))["email"].Str());
            if (user == null || user["email_verified"].Bool()) return Fail(400, "Нет неподтверждённой регистрации с этим email.");
            store.SendCode(user["email"].Str()!, "verify");
            return Ok("Код отправлен повторно.");
        }).AllowAnonymous();

        api.MapPost("auth/password-reset/request/", async (HttpContext ctx) =>
        {
            var user = store.FindUser((await Res.Body(ctx))["email"].Str());
            if (user == null) return Fail(400, "Пользователь с таким email не найден.");
            store.SendCode(user["email"].Str()!, "reset");
            return Ok("Код для сброса пароля отправлен на email.");
        }).AllowAnonymous();

        api.MapPost("auth/password-reset/confirm/", async Task<IResult> (HttpContext ctx) =>
            SetPassword(store, await Res.Body(ctx), "reset", null)).AllowAnonymous();

        api.MapPost("auth/password-change/request/", (HttpContext ctx) =>
        {
            store.SendCode(ctx.Me()["email"].Str()!, "change");
            return Ok("Код для смены пароля отправлен на email.");
        });

        api.MapPost("auth/password-change/confirm/", async Task<IResult> (HttpContext ctx) =>
            SetPassword(store, await Res.Body(ctx), "change", ctx.MeId()));

        api.MapGet("app/version/", (HttpContext ctx) =>
        {
            var platform = ctx.Request.Query["platform"].FirstOrDefault() ?? "windows";
            var latest = store.Where("app_versions", v => v["platform"].Str() == platform).MaxBy(v => v["version_code"].Dec());
            return latest == null ? Res.NotFound() : Results.Json(latest);
        }).AllowAnonymous();

        api.MapGet("users/me/", (HttpContext ctx) => Me(store, ctx.Me()));

        api.MapPatch("users/me/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var fields = new JsonObject();
            foreach (var k in new[] { "first_name", "last_name", "phone" })
                if (b.ContainsKey(k)) fields[k] = b[k]?.DeepClone();
            return Me(store, store.Update("users", ctx.MeId(), fields)!);
        });

        api.MapGet("permissions/", (HttpContext ctx) => Res.List(ctx, store.Where("permissions")));
    }

    static IResult Ok(string message) => Results.Json(new JsonObject { ["success"] = true, ["message"] = message });

    static IResult? Unverified(JsonObject user)
        => user["email_verified"]?.GetValue<bool>() == false ? Fail(400, "Email не подтверждён: введите код из письма.") : null;

    /// <summary>Sets a new password against a reset/change code; for a change the code must be the signed-in user's.</summary>
    static IResult SetPassword(Store store, JsonObject b, string purpose, string? meId)
    {
        var user = store.FindUser(b["email"].Str());
        if (user == null || meId != null && user["id"].Str() != meId || !store.TakeCode(user["email"].Str()!, purpose, b["code"].Str()))
            return Fail(400, "Неверный код подтверждения.");
        if (string.IsNullOrEmpty(b["new_password"].Str())) return Fail(400, "Укажите новый пароль.");
        store.Update("users", user["id"].Str()!, new JsonObject { ["password"] = b["new_password"].Str() });
        return Ok("Пароль изменён.");
    }

    static IResult Me(Store store, JsonObject user)
        => Results.Json(new JsonObject { ["user"] = Store.Public(user), ["companies"] = Companies(store, user["id"].Str()!) });

    static JsonArray Companies(Store store, string userId)
        => new(store.CompaniesOf(userId).Select(c => (JsonNode?)CompaniesApi.Out(store, store.Get("companies", c)!, userId)).ToArray());

    /// <summary>A failed sign-in answer: {"success":false,"error":...}.</summary>
    public static IResult Fail(int status, string error)
        => Results.Json(new JsonObject { ["success"] = false, ["error"] = error }, statusCode: status);

    /// <summary>The LoginResponse of a user: tokens, profile, companies and, with a device id, a device token.</summary>
    public static IResult SignedIn(Store store, JsonObject user, string? deviceId = null, bool newDeviceToken = true)
    {
        var id = user["id"].Str()!;
        user = store.Update("users", id, new JsonObject { ["last_login"] = Store.Now() })!;
        store.Seen(id);
        var answer = new JsonObject
        {
            ["success"] = true,
            ["user"] = Store.Public(user),
            ["account"] = new JsonObject { ["id"] = id, ["is_active"] = user["is_active"]?.DeepClone() ?? true },
            ["tokens"] = new JsonObject { ["access"] = store.IssueToken(id), ["refresh"] = store.IssueToken(id) },
            ["companies"] = Companies(store, id)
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
