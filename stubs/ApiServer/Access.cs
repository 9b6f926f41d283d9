// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.WebUtilities;

namespace ApiServer;

/// <summary>
/// Bearer tokens and company/admin checks. Endpoints marked .AllowAnonymous() are public; every other /api/v1 call needs a
/// known token, and a call naming a company (/api/v1/companies/{id}/... or ?company_id=) needs membership in it.
/// </summary>
public static class Access
{
    public static Store Store(this HttpContext ctx) => ctx.RequestServices.GetRequiredService<Store>();

    /// <summary>The signed-in user (set by the guard).</summary>
    public static JsonObject Me(this HttpContext ctx) => (JsonObject)ctx.Items["user"]!;

    public static string MeId(this HttpContext ctx) => ctx.Me()["id"].Str()!;

    /// <summary>Null if the user is a member of the company; else 404 (no such company) or 403.</summary>
    public static IResult? RequireMember(this HttpContext ctx, string? companyId)
    {
        var store = ctx.Store();
        if (store.Get("companies", companyId) == null) return Res.NotFound();
        return store.Member(companyId!, ctx.MeId()) == null ? Res.Detail(403, "У вас нет доступа к этой компании.") : null;
    }

    /// <summary>Null for a service admin (is_staff); else 403.</summary>
    public static IResult? RequireAdmin(this HttpContext ctx)
        => ctx.Me()["is_staff"].Bool() ? null : Res.Detail(403, "У вас недостаточно прав для выполнения данного действия.");

    public static async Task Guard(HttpContext ctx, RequestDelegate next)
    {
        if (ctx.Request.Path.StartsWithSegments("/api/v1") && ctx.GetEndpoint()?.Metadata.GetMetadata<IAllowAnonymous>() == null
            && Check(ctx) is { } refused)
            await refused.ExecuteAsync(ctx);
        else
            await next(ctx);
    }

    static IResult? Check(HttpContext ctx)
    {
        var auth = ctx.Request.Headers.Authorization.ToString();
        var user = auth.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? ctx.Store().UserByToken(auth[7..].Trim()) : null;
        if (user == null) return Res.Detail(401, "Учетные данные не были предоставлены.");
        ctx.Items["user"] = user;
        ctx.Store().Seen(user["id"].Str()!);
        var seg = ctx.Request.Path.Value!.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var company = seg.Length > 3 && seg[2] == "companies" && Guid.TryParse(seg[3], out _) ? seg[3] : ctx.Request.Query["company_id"].FirstOrDefault();
        return string.IsNullOrEmpty(company) ? null : ctx.RequireMember(company);
    }
}

/// <summary>Common answers and request reading.</summary>
public static class Res
{
    public static IResult Detail(int status, string detail) => Results.Json(new JsonObject { ["detail"] = detail }, statusCode: status);

    public static IResult NotFound() => Detail(404, "Не найдено.");

    public static IResult Bad(string detail) => Detail(400, detail);

    /// <summary>The JSON body as an object (empty if there is none).</summary>
    public static async Task<JsonObject> Body(HttpContext ctx)
    {
        using var reader = new StreamReader(ctx.Request.Body);
        var text = await reader.ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? new JsonObject() : JsonNode.Parse(text) as JsonObject ?? new JsonObject();
    }

    /// <summary>A bare array, or a page {"count","next","previous","results"} when asked or when limit/offset is in the query.</summary>
    public static IResult List(HttpContext ctx, IEnumerable<JsonNode?> items, bool paged = false)
    {
        var all = items.ToArray();
        var q = ctx.Request.Query;
        if (!paged && !q.ContainsKey("limit") && !q.ContainsKey("offset")) return Results.Json(new JsonArray(all));
        int.TryParse(q["offset"], out var off);
        off = Math.Clamp(off, 0, all.Length);
        if (!int.TryParse(q["limit"], out var lim) || lim <= 0) lim = all.Length;
        string Link(int o) => QueryHelpers.AddQueryString($"{ctx.Request.Scheme}://{ctx.Request.Host}{ctx.Request.Path}",
            q.Where(p => p.Key != "offset").Append(new("offset", o.ToString())));
        return Results.Json(new JsonObject
        {
            ["count"] = all.Length,
            ["next"] = off + lim < all.Length ? Link(off + lim) : null,
            ["previous"] = off > 0 ? Link(Math.Max(0, off - lim)) : null,
            ["results"] = new JsonArray(all.Skip(off).Take(lim).ToArray())
        });
    }
}
