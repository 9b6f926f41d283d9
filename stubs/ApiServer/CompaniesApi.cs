// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class CompaniesApi
{
    static readonly string[] ReadOnly = ["id", "owner", "is_admin", "user_role_name", "has_active_subscription", "subscription", "permissions", "created_at", "updated_at"];

    // Companies, storage, members, roles, invites, audit log.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections["companies"] = "Компании";
        store.Sections["members"] = "Сотрудники";

        api.MapGet("companies/", (HttpContext ctx) =>
            Res.List(ctx, store.CompaniesOf(ctx.MeId()).Select(id => (JsonNode?)Out(store, store.Get("companies", id)!, ctx.MeId()))));

        api.MapPost("companies/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            if (string.IsNullOrWhiteSpace(b["name"].Str())) return Res.Bad("Укажите название компании.");
            foreach (var readOnly in ReadOnly)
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

        api.MapPatch("companies/{companyId}/", async (HttpContext ctx, string companyId) =>
        {
            if (Admin(ctx, companyId) is { } refused) return refused;
            var b = await Res.Body(ctx);
            foreach (var readOnly in ReadOnly)
                b.Remove(readOnly);
            if (b.ContainsKey("name") && string.IsNullOrWhiteSpace(b["name"].Str())) return Res.Bad("Укажите название компании.");
            var before = store.Get("companies", companyId)!;
            var after = store.Update("companies", companyId, b)!;
            store.Audit(ctx, companyId, "companies", "update", "company", companyId, after["name"].Str(), Store.Diff(before, after));
            return Results.Json(Out(store, after, ctx.MeId()));
        });

        api.MapDelete("companies/{companyId}/", (HttpContext ctx, string companyId) =>
        {
            if (Admin(ctx, companyId) is { } refused) return refused;
            var company = store.Delete("companies", companyId)!;
            foreach (var m in store.Where("members", m => m["company"].Str() == companyId))
                store.Delete("members", m["id"].Str()!);
            store.Audit(ctx, companyId, "companies", "delete", "company", companyId, company["name"].Str());
            return Results.NoContent();
        });

        api.MapGet("companies/{companyId}/storage/", (HttpContext ctx, string companyId) =>
        {
            var files = store.Where("files", f => f["company"].Str() == companyId);
            var used = store.StorageUsed(companyId);
            var free = store.Get("storage_base", "base")!;
            var baseLimit = (long)(BillingApi.Status(store, companyId)["plan"]?["storage_limit_bytes"] ?? free["limit_bytes"]).Dec();
            var addons = store.Where("payments", p => p["company"].Str() == companyId && p["package_code"] != null && p["status"].Str() == "paid"
                    && string.CompareOrdinal(p["expires_at"].Str(), Store.Now()) > 0)
                .Select(p => (JsonNode?)new JsonObject { ["code"] = p["package_code"].Str(), ["storage_bytes"] = p["storage_bytes"]?.DeepClone(), ["expires_at"] = p["expires_at"].Str() })
                .ToArray();
            var limit = baseLimit + addons.Sum(a => (long)a!["storage_bytes"].Dec());
            return Results.Json(new JsonObject
            {
                ["company_id"] = companyId, ["used_bytes"] = used, ["limit_bytes"] = limit, ["base_limit_bytes"] = baseLimit,
                ["addon_limit_bytes"] = limit - baseLimit, ["available_bytes"] = Math.Max(0, limit - used),
                ["usage_percent"] = limit > 0 ? Math.Round(100.0 * used / limit, 2) : 100, ["files_count"] = files.Count,
                ["by_module"] = new JsonArray(files.GroupBy(f => f["module"].Str() ?? "other").Select(g => (JsonNode?)new JsonObject
                    { ["module"] = g.Key, ["used_bytes"] = g.Sum(f => (long)f["size"].Dec()), ["files_count"] = g.Count() }).ToArray()),
                ["addon_packages"] = new JsonArray(addons), ["max_upload_bytes"] = free["max_upload_bytes"]?.DeepClone(), ["can_upload"] = used < limit
            });
        });

        api.MapGet("companies/{companyId}/members/", (HttpContext ctx, string companyId) =>
            Res.List(ctx, store.Where("members", m => m["company"].Str() == companyId).Select(m => (JsonNode?)Member(store, m))));

        api.MapGet("companies/{companyId}/roles/", (HttpContext ctx, string companyId) =>
            Res.List(ctx, store.Where("roles", r => r["company"].Str() is null || r["company"].Str() == companyId)));

        api.MapPost("companies/{companyId}/members/{memberId}/set_role/", async (HttpContext ctx, string companyId, string memberId) =>
        {
            if ((Find(companyId, memberId, out var m) ?? Admin(ctx, companyId)) is { } refused) return refused;
            var role = store.Get("roles", (await Res.Body(ctx))["role"].Str());
            if (role == null || role["company"].Str() is { } owner && owner != companyId) return Res.Bad("Роль не найдена.");
            var saved = store.Update("members", memberId, new JsonObject { ["role"] = role["id"].Str() })!;
            AuditMember(ctx, "update", m, saved);
            return Results.Json(Member(store, saved));
        });

        api.MapPost("companies/{companyId}/members/invite-email/", async (HttpContext ctx, string companyId) =>
        {
            if (Admin(ctx, companyId) is { } refused) return refused;
            var b = await Res.Body(ctx);
            var email = b["email"].Str()?.Trim();
            if (string.IsNullOrEmpty(email) || !email.Contains('@')) return Res.Bad("Укажите корректный email.");
            if (store.FindUser(email) is { } u && store.Member(companyId, u["id"].Str()!) != null) return Res.Bad("Пользователь уже состоит в компании.");
            b["email"] = email;
            b["company"] = companyId;
            store.Insert("invites", b);
            store.SendCode(email, "invite:" + companyId);
            return Results.Json(new JsonObject { ["success"] = true, ["message"] = $"Код приглашения отправлен на {email}." });
        });

        api.MapPost("companies/{companyId}/members/confirm-email-invite/", async (HttpContext ctx, string companyId) =>
        {
            if (Admin(ctx, companyId) is { } refused) return refused;
            var b = await Res.Body(ctx);
            var email = b["email"].Str() ?? "";
            var invite = store.Find("invites", i => i["company"].Str() == companyId && string.Equals(i["email"].Str(), email, StringComparison.OrdinalIgnoreCase));
            if (invite == null || !store.TakeCode(email, "invite:" + companyId, b["code"].Str())) return Res.Bad("Неверный код приглашения.");
            store.Delete("invites", invite["id"].Str()!);
            var user = store.FindUser(email) ?? store.Insert("users", new JsonObject
            {
                ["login"] = invite["email"].Str(), ["email"] = invite["email"].Str(), ["first_name"] = invite["first_name"].Str(),
                ["last_name"] = invite["last_name"].Str(), ["phone"] = invite["phone"].Str(), ["is_staff"] = false, ["is_active"] = true, ["email_verified"] = true
            });
            if (store.Member(companyId, user["id"].Str()!) != null) return Res.Bad("Пользователь уже состоит в компании.");
            var m = store.Insert("members", new JsonObject { ["company"] = companyId, ["user"] = user["id"].Str(), ["role"] = null, ["is_admin"] = false });
            AuditMember(ctx, "create", null, m);
            return Results.Json(Member(store, m), statusCode: 201);
        });

        api.MapDelete("companies/{companyId}/members/{memberId}/", (HttpContext ctx, string companyId, string memberId) => Remove(ctx, companyId, memberId, false));
        api.MapDelete("companies/{companyId}/members/{memberId}/remove_heavy/", (HttpContext ctx, string companyId, string memberId) => Remove(ctx, companyId, memberId, true));

        api.MapGet("audit-logs/", (HttpContext ctx) =>
        {
            var q = ctx.Request.Query;
            var company = q["company_id"].FirstOrDefault();
            var mine = store.CompaniesOf(ctx.MeId());
            string? Arg(string name) => q[name].FirstOrDefault();
            bool Is(JsonObject e, string field, string name) => Arg(name) is not { } v || string.Equals(e[field].Str(), v, StringComparison.OrdinalIgnoreCase);
            var entries = store.Where("audit", e => (company != null ? e["company"].Str() == company : mine.Contains(e["company"].Str() ?? ""))
                && Is(e, "section", "section") && Is(e, "action", "action") && Is(e, "user", "user_id")
                && string.CompareOrdinal(e["created_at"].Str()![..10], Arg("date_from") ?? "") >= 0
                && string.CompareOrdinal(e["created_at"].Str()![..10], Arg("date_to") ?? "9999") <= 0);
            if (!q.ContainsKey("limit")) ctx.Request.QueryString = ctx.Request.QueryString.Add("limit", "50");
            return Res.List(ctx, entries.AsEnumerable().Reverse());
        });

        api.MapGet("companies/{companyId}/audit-sections/", (HttpContext ctx, string companyId) =>
            Res.List(ctx, store.Sections.Select(s => (JsonNode?)new JsonObject { ["value"] = s.Key, ["label"] = s.Value })));

        IResult? Find(string companyId, string memberId, out JsonObject m)
        {
            m = store.Get("members", memberId)!;
            return m?["company"].Str() == companyId ? null : Res.NotFound();
        }

        void AuditMember(HttpContext ctx, string action, JsonObject? before, JsonObject? after)
        {
            var m = after ?? before!;
            store.Audit(ctx, m["company"].Str(), "members", action, "company_member", m["id"].Str(),
                store.Get("users", m["user"].Str())?["email"].Str(), Store.Diff(before, after));
        }

        // The heavy removal also takes the user's fund-request access entries and task assignments in this company.
        IResult Remove(HttpContext ctx, string companyId, string memberId, bool heavy)
        {
            if ((Find(companyId, memberId, out var m) ?? Admin(ctx, companyId)) is { } refused) return refused;
            var userId = m["user"].Str();
            if (userId == store.Get("companies", companyId)!["owner"].Str()) return Res.Bad("Владельца компании нельзя удалить.");
            store.Delete("members", memberId);
            AuditMember(ctx, "delete", m, null);
            if (heavy)
            {
                foreach (var a in store.Where("fund_request_access", a => a["company"].Str() == companyId && a["user"].Str() == userId))
                    store.Delete("fund_request_access", a["id"].Str()!);
                foreach (var t in store.Where("tasks", t => t["company"].Str() == companyId && t["performer"].Str() == userId))
                    store.Update("tasks", t["id"].Str()!, new JsonObject { ["performer"] = null });
            }
            return Results.NoContent();
        }
    }

    /// <summary>Null if the signed-in user is an admin member of the company; else 404/403.</summary>
    public static IResult? Admin(HttpContext ctx, string? companyId)
        => ctx.RequireMember(companyId) ?? (ctx.Store().Member(companyId!, ctx.MeId())!["is_admin"].Bool()
            ? null : Res.Detail(403, "Действие доступно только администратору компании."));

    /// <summary>A member with the user's name, login, e-mail and role name.</summary>
    static JsonObject Member(Store store, JsonObject m)
    {
        var u = store.Get("users", m["user"].Str()) ?? new JsonObject();
        m["user_login"] = u["login"].Str();
        m["user_email"] = u["email"].Str();
        m["user_full_name"] = $"{u["first_name"].Str()} {u["last_name"].Str()}".Trim();
        m["user_display_name"] = u["email"].Str() ?? u["login"].Str();
        m["role_name"] = store.Get("roles", m["role"].Str())?["name"].Str();
        return m;
    }

    /// <summary>A company as the given user sees it.</summary>
    public static JsonObject Out(Store store, JsonObject company, string userId)
    {
        var member = store.Member(company["id"].Str()!, userId);
        var role = store.Get("roles", member?["role"].Str());
        var status = BillingApi.Status(store, company["id"].Str()!);
        company["is_admin"] = member?["is_admin"].Bool() ?? false;
        company["user_role_name"] = role?["name"].Str();
        company["permissions"] = company["is_admin"]!.GetValue<bool>()
            ? new JsonArray(store.Where("permissions").Select(p => (JsonNode?)p["code"].Str()).ToArray())
            : role?["permissions"]?.DeepClone() ?? new JsonArray();
        company["has_active_subscription"] = status["has_active_subscription"]!.DeepClone();
        company["subscription"] = status;
        return company;
    }
}
