namespace ApiServer;

public static class CompaniesApi
{
    // Companies, storage, members, roles, invites, audit log.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        api.MapGet("companies/", (HttpContext ctx) =>
            Res.List(ctx, store.CompaniesOf(ctx.MeId()).Select(id => (JsonNode?)Out(store, store.Get("companies", id)!, ctx.MeId()))));

        api.MapPost("companies/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            if (string.IsNullOrWhiteSpace(b["name"].Str())) return Res.Bad("Укажите название компании.");
            foreach (var readOnly in new[] { "id", "is_admin", "user_role_name", "has_active_subscription", "subscription", "permissions", "created_at" })
                b.Remove(readOnly);
            b["owner"] = ctx.MeId();
            var company = store.Insert("companies", b);
            var id = company["id"].Str()!;
            store.Insert("members", new JsonObject { ["company"] = id, ["user"] = ctx.MeId(), ["role"] = null, ["is_admin"] = true });
            store.Audit(ctx, id, "companies", "create", "company", id, b["name"].Str());
            return Results.Json(Out(store, company, ctx.MeId()), statusCode: 201);
        });

        api.MapGet("companies/{companyId}/", (HttpContext ctx, string companyId) =>
            Results.Json(Out(store, store.Get("companies", companyId)!, ctx.MeId())));
    }

    /// <summary>A company as the given user sees it.</summary>
    public static JsonObject Out(Store store, JsonObject company, string userId)
    {
        var member = store.Member(company["id"].Str()!, userId);
        company["is_admin"] = member?["is_admin"].Bool() ?? false;
        company["has_active_subscription"] = false;
        return company;
    }
}
