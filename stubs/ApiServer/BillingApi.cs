// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class BillingApi
{
    // Subscription plans, subscriptions, payments, storage add-ons. Unpaid until a test marks a payment paid.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.PaymentPaid = p =>
        {
            var id = p["id"].Str()!;
            if (p["package_code"] != null)
                store.Update("payments", id, new JsonObject { ["expires_at"] = Later((int)p["months"].Dec()) });
            else if (store.Get("subscriptions", p["subscription"].Str()) is { } s && s["status"].Str() == "pending")
                store.Update("subscriptions", s["id"].Str()!, new JsonObject
                {
                    ["status"] = "active", ["started_at"] = Store.Now(), ["auto_renew"] = true,
                    ["expires_at"] = Later((int)store.Get("subscription_plans", s["plan"].Str())!["duration_months"].Dec())
                });
        };

        api.MapGet("subscriptions/plans/", (HttpContext ctx) => Res.List(ctx, store.Where("subscription_plans").Select(Plan)));

        api.MapGet("subscriptions/status/", (HttpContext ctx) => ctx.Request.Query["company_id"].FirstOrDefault() is { } company
            ? Results.Json(Status(store, company)) : Res.Bad("Не указана компания."));

        api.MapPost("subscriptions/", async (HttpContext ctx) =>
        {
            var b = await Res.Body(ctx);
            var company = b["company_id"].Str();
            if (CompaniesApi.Admin(ctx, company) is { } refused) return refused;
            var plan = store.Get("subscription_plans", b["plan_id"].Str());
            if (plan == null) return Res.Bad("Тариф не найден.");
            var sub = store.Insert("subscriptions", new JsonObject
                { ["company"] = company, ["plan"] = plan["id"].Str(), ["status"] = "pending", ["auto_renew"] = false, ["started_at"] = null, ["expires_at"] = null });
            var payment = Pay(store, company!, plan["price_total"].Dec(), new JsonObject { ["subscription"] = sub["id"].Str() });
            const string message = "Подписка начнёт действовать после оплаты.";
            return Results.Json(new JsonObject
            {
                ["success"] = true, ["message"] = message,
                ["data"] = new JsonObject { ["subscription"] = Sub(store, sub), ["payment"] = payment, ["message"] = message }
            }, statusCode: 201);
        });

        api.MapGet("subscriptions/", (HttpContext ctx) =>
        {
            var company = ctx.Request.Query["company_id"].FirstOrDefault();
            var mine = store.CompaniesOf(ctx.MeId());
            return Res.List(ctx, store.Where("subscriptions", s => company != null ? s["company"].Str() == company : mine.Contains(s["company"].Str()!))
                .Select(s => Sub(store, s)));
        });

        api.MapPost("subscriptions/{id}/cancel/", (HttpContext ctx, string id) =>
        {
            var s = store.Get("subscriptions", id);
            if (s == null) return Res.NotFound();
            if (CompaniesApi.Admin(ctx, s["company"].Str()) is { } refused) return refused;
            if (s["status"].Str() == "cancelled") return Res.Bad("Подписка уже отменена.");
            foreach (var p in store.Where("payments", p => p["subscription"].Str() == id && p["status"].Str() == "pending"))
                store.Update("payments", p["id"].Str()!, new JsonObject { ["status"] = "cancelled" });
            s = store.Update("subscriptions", id, new JsonObject { ["status"] = "cancelled", ["auto_renew"] = false })!;
            return Results.Json(new JsonObject { ["success"] = true, ["message"] = "Подписка отменена.", ["subscription"] = Sub(store, s) });
        });

        api.MapPost("companies/{companyId}/storage/addon-payment/", async (HttpContext ctx, string companyId) =>
        {
            if (CompaniesApi.Admin(ctx, companyId) is { } refused) return refused;
            var pack = store.Get("storage_addons", (await Res.Body(ctx))["package_code"].Str());
            if (pack == null) return Res.Bad("Пакет хранилища не найден.");
            var payment = Pay(store, companyId, pack["price"].Dec(), new JsonObject
                { ["package_code"] = pack["code"].Str(), ["storage_bytes"] = pack["storage_bytes"]?.DeepClone(), ["months"] = pack["months"]?.DeepClone() });
            return Results.Json(new JsonObject { ["success"] = true, ["message"] = "Пакет подключится после оплаты.", ["payment"] = payment }, statusCode: 201);
        });
    }

    static string Later(int months) => DateTime.UtcNow.AddMonths(months).ToString("o");

    static JsonNode Plan(JsonObject p)
    {
        var discount = p["discount_percent"].Dec();
        p["display_name"] = $"{p["name"].Str()}, {p["duration_months"].Str()} мес." + (discount > 0 ? $" (−{discount}%)" : "");
        return p;
    }

    static JsonNode Sub(Store store, JsonObject s)
    {
        s["plan"] = Plan(store.Get("subscription_plans", s["plan"].Str())!);
        return s;
    }

    /// <summary>Stores a pending payment (payments collection) and answers it as the client's PaymentData.</summary>
    static JsonObject Pay(Store store, string companyId, decimal amount, JsonObject fields)
    {
        fields["company"] = companyId;
        fields["amount"] = amount;
        fields["currency"] = "RUB";
        fields["status"] = "pending";
        var p = store.Insert("payments", fields);
        return new JsonObject { ["payment_id"] = p["id"].Str(), ["amount"] = amount, ["currency"] = "RUB" };
    }

    /// <summary>The company's subscription state: its active paid plan, or no_subscription.</summary>
    public static JsonObject Status(Store store, string companyId)
    {
        var s = store.Where("subscriptions", s => s["company"].Str() == companyId && s["status"].Str() == "active"
            && string.CompareOrdinal(s["expires_at"].Str(), Store.Now()) > 0).LastOrDefault();
        if (s == null) return new JsonObject { ["has_active_subscription"] = false, ["status"] = "no_subscription" };
        var expires = DateTime.Parse(s["expires_at"].Str()!, null, System.Globalization.DateTimeStyles.RoundtripKind);
        return new JsonObject
        {
            ["has_active_subscription"] = true, ["status"] = "active", ["expires_at"] = s["expires_at"].Str(),
            ["days_until_expiry"] = (int)Math.Ceiling((expires - DateTime.UtcNow).TotalDays), ["plan"] = Sub(store, s)["plan"]!.DeepClone()
        };
    }
}
