// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using System.Globalization;
using System.Security.Cryptography;

namespace ApiServer;

public static class AdminApi
{
    static DateTime At(JsonNode? n) => DateTime.TryParse(n.Str(), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var d) ? d : DateTime.MinValue;

    static JsonArray Chart(IEnumerable<(DateTime At, decimal Value)> points) => new(points.GroupBy(p => p.At.Date).OrderBy(g => g.Key)
        .Select(g => (JsonNode?)new JsonObject { ["date"] = g.Key.ToString("yyyy-MM-dd"), ["value"] = g.Sum(p => p.Value) }).ToArray());

    // Service admin: summary, analytics, tickets, errors, users.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        var g = api.MapGroup("admin").AddEndpointFilter(async (ctx, next) => ctx.HttpContext.RequireAdmin() ?? await next(ctx));
        var now = () => DateTime.UtcNow;

        g.MapGet("summary/", (int? days) =>
        {
            var from = now().AddDays(-(days ?? 30));
            var paid = store.Where("payments", p => p["status"].Str() == "paid");
            var mrr = paid.Where(p => At(p["paid_at"]) >= now().AddDays(-30)).Sum(p => p["amount"].Dec());
            var payers = paid.Where(p => At(p["paid_at"]) >= now().AddDays(-30)).Select(p => p["company"].Str()).Distinct().Count();
            var subs = store.Where("subscriptions");
            var estimates = store.Where("estimates");
            var users = store.Where("users");
            int SeenSince(IEnumerable<JsonObject> list, DateTime since) => list.Count(u => store.LastSeen(u["id"].Str()) >= since);
            var old = users.Where(u => At(u["created_at"]) < now().AddDays(-30)).ToList();
            return Results.Json(new JsonObject
            {
                ["mrr"] = mrr, ["arr"] = mrr * 12, ["arpu"] = payers > 0 ? Math.Round(mrr / payers, 2) : 0, ["forecast_next_month"] = mrr,
                ["churn_rate"] = subs.Count(s => s["status"].Str() is "active" or "cancelled") is > 0 and var n
                    ? Math.Round(100m * subs.Count(s => s["status"].Str() == "cancelled") / n, 1) : 0,
                ["total_estimate_sum"] = estimates.Sum(e => e["total_cost"].Dec()),
                ["estimates_by_status"] = new JsonArray(estimates.GroupBy(e => e["status"].Str() ?? "draft")
                    .Select(s => (JsonNode?)new JsonObject { ["status"] = s.Key, ["count"] = s.Count() }).ToArray()),
                ["revenue_chart"] = Chart(paid.Where(p => At(p["paid_at"]) >= from).Select(p => (At(p["paid_at"]), p["amount"].Dec()))),
                ["registrations_chart"] = Chart(users.Where(u => At(u["created_at"]) >= from).Select(u => (At(u["created_at"]), 1m))),
                ["new_objects_30d_count"] = store.Where("construction_objects", o => At(o["created_at"]) >= now().AddDays(-30)).Count,
                ["online_users_count"] = SeenSince(users, now().AddMinutes(-5)), ["dau"] = SeenSince(users, now().AddDays(-1)),
                ["mau"] = SeenSince(users, now().AddDays(-30)), ["retention_30d"] = old.Count > 0 ? Math.Round(100m * SeenSince(old, now().AddDays(-30)) / old.Count, 1) : 0,
                ["total_users_count"] = users.Count, ["total_companies_count"] = store.Where("companies").Count,
                ["paid_subscriptions_count"] = subs.Count(s => s["status"].Str() == "active"), ["trial_subscriptions_count"] = subs.Count(s => s["status"].Str() == "trial"),
                ["expiring_soon_7d"] = subs.Count(s => s["status"].Str() == "active" && At(s["expires_at"]) is var e && e >= now() && e <= now().AddDays(7)),
                ["system_errors_24h"] = store.Where("system_errors", e => At(e["created_at"]) >= now().AddDays(-1)).Count,
                ["total_storage_bytes"] = store.Where("files").Sum(f => (long)f["size"].Dec()),
                ["last_updated"] = Store.Now()
            });
        });

        JsonObject Company(JsonObject co)
        {
            var id = co["id"].Str()!;
            var sub = store.Where("subscriptions", s => s["company"].Str() == id && s["status"].Str() == "active").LastOrDefault();
            var plan = store.Get("subscription_plans", sub?["plan"].Str());
            var last = store.Where("audit", a => a["company"].Str() == id).Select(a => a["created_at"].Str()).Max();
            return new JsonObject
            {
                ["id"] = id, ["name"] = co["name"].Str(), ["created_at"] = co["created_at"]?.DeepClone(),
                ["members_count"] = store.Where("members", m => m["company"].Str() == id).Count,
                ["estimates_count"] = store.Where("estimates", e => e["company"].Str() == id).Count, ["storage_usage_bytes"] = store.StorageUsed(id),
                ["active_plan"] = plan?["name"].Str(), ["plan_display_name"] = plan?["name"].Str(), ["plan_tier_name"] = plan?["tier_name"].Str(),
                ["subscription_status"] = sub?["status"].Str() ?? "none", ["monthly_revenue"] = plan?["price_effective_month"].Dec() ?? 0,
                ["subscription_duration_months"] = (int)(plan?["duration_months"].Dec() ?? 0), ["auto_renew"] = sub?["auto_renew"].Bool() ?? false,
                ["expires_at"] = sub?["expires_at"]?.DeepClone(), ["last_activity"] = last, ["is_sleeping"] = last == null || At(last) < now().AddDays(-30),
                ["is_test"] = co["is_test"].Bool()
            };
        }
        g.MapGet("companies/", (HttpContext c) => Res.List(c, store.Where("companies").Select(Company)));
        g.MapPost("companies/{id}/toggle_test/", async (HttpContext c, string id) =>
            store.Update("companies", id, new JsonObject { ["is_test"] = (await Res.Body(c))["is_test"].Bool() }) is { } co ? Results.Json(Company(co)) : Res.NotFound());

        JsonObject Ticket(JsonObject t)
        {
            var isNew = SupportApi.Messages(store, t["id"].Str(), true)
                .Any(m => m["sender_type"].Str() == "user" && string.CompareOrdinal(m["created_at"].Str(), t["admin_read_at"].Str() ?? "") > 0);
            var status = t["status"].Str() ?? "";
            return new JsonObject
            {
                ["id"] = t["id"].Str(), ["subject"] = t["subject"].Str(), ["status"] = SupportApi.Statuses.GetValueOrDefault(status, status), ["status_key"] = status,
                ["message_status"] = isNew ? "new" : "read", ["has_new_messages"] = isNew, ["user_email"] = store.Get("users", t["user"].Str())?["email"].Str(),
                ["company_name"] = store.Get("companies", t["company"].Str())?["name"].Str(), ["created_at"] = t["created_at"]?.DeepClone(), ["is_closed"] = status == "closed"
            };
        }
        g.MapGet("tickets/", (HttpContext c) => Res.List(c, store.Where("support_tickets").OrderByDescending(t => t["created_at"].Str()).Select(Ticket)));
        g.MapGet("tickets/{id}/messages/", (HttpContext c, string id) =>
        {
            if (store.Update("support_tickets", id, new JsonObject { ["admin_read_at"] = Store.Now() }) == null) return Res.NotFound();
            return Res.List(c, SupportApi.Messages(store, id, true).Select(m => SupportApi.MessageOut(store, m)));
        });
        g.MapPost("tickets/{id}/reply/", async (HttpContext c, string id) =>
        {
            if (store.Get("support_tickets", id) is not { } t) return Res.NotFound();
            if (await SupportApi.AddMessage(store, c, t, "support") is not { } m) return Res.Bad("Введите текст сообщения.");
            store.Update("support_tickets", id, new JsonObject
            {
                ["status"] = t["status"].Str() == "closed" ? "closed" : "waiting_user", ["admin_read_at"] = Store.Now(),
                ["first_response_at"] = t["first_response_at"]?.DeepClone() ?? Store.Now()
            });
            SupportApi.Notify(store, t["user"].Str()!, "support_reply", "Ответ поддержки", $"{t["ticket_number"].Str()}: {m["text"].Str()}",
                new JsonObject { ["object_type"] = "support_ticket", ["object_id"] = id, ["sender_name"] = m["author_display_name"].Str() });
            return Results.Json(m, statusCode: 201);
        });
        g.MapPost("tickets/{id}/toggle_status/", (string id) =>
        {
            if (store.Get("support_tickets", id) is not { } t) return Res.NotFound();
            var closed = t["status"].Str() == "closed";
            return Results.Json(Ticket(store.Update("support_tickets", id,
                new JsonObject { ["status"] = closed ? "open" : "closed", ["closed_at"] = closed ? null : Store.Now() })!));
        });

        g.MapGet("errors/", (HttpContext c) => Res.List(c, store.Where("system_errors").OrderByDescending(e => e["created_at"].Str())));
        g.MapGet("users/", (HttpContext c) => Res.List(c, store.Where("users").Select(Store.Public)));
        g.MapPost("users/{id}/reset_password/", (string id) =>
        {
            var password = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant();
            return store.Update("users", id, new JsonObject { ["password"] = password }) is { } u
                ? Results.Json(new JsonObject { ["email"] = u["email"].Str(), ["new_password"] = password }) : Res.NotFound();
        });
    }
}
