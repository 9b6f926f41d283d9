// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using System.Globalization;

namespace ApiServer;

public static class HistoryApi
{
    // Client history: the audit entries of clients, sites and estimates with their linked records.
    static readonly Dictionary<string, (string Col, string Noun, string Icon, string Color)> Kinds = new()
    {
        ["client"] = ("clients", "клиента", "К", "#2f80ed"),
        ["construction_object"] = ("construction_objects", "объекта", "О", "#119da4"),
        ["estimate"] = ("estimates", "сметы", "С", "#7c3aed")
    };

    public static void Map(RouteGroupBuilder api, Store store)
    {
        api.MapGet("client-history/", (HttpContext c) =>
        {
            string? P(string k) => c.Request.Query[k].FirstOrDefault() is { Length: > 0 } v ? v : null;
            DateTime? D(string k) => DateTime.TryParse(P(k), CultureInfo.InvariantCulture, out var d) ? d.Date : null;
            var company = P("company_id");
            if (company == null) return Res.Bad("Не указана компания.");
            DateTime? from = D("date_from"), to = D("date_to");
            var events = store.Where("audit", a => a["company"].Str() == company && Kinds.ContainsKey(a["model_name"].Str() ?? ""))
                .Select(a => Event(store, a))
                .Where(e => Is(e, "client_id", P("client_id")) && Is(e, "construction_object_id", P("object_id"))
                    && Is(e, "estimate_id", P("estimate_id")) && (from == null || Day(e) >= from) && (to == null || Day(e) <= to))
                .ToList();
            return Results.Json(new JsonObject
            {
                ["events"] = new JsonArray(events.Where(e => Is(e, "event_type", P("event_type"))).ToArray<JsonNode?>()),
                ["event_types"] = new JsonArray(events.Select(e => e["event_type"].Str()).Distinct().Order().Select(t => (JsonNode?)t).ToArray())
            });
        });
    }

    static bool Is(JsonObject e, string key, string? want) => want == null || string.Equals(e[key].Str(), want, StringComparison.OrdinalIgnoreCase);

    /// <summary>Moscow time (UTC+3) of an event.</summary>
    static DateTime At(JsonObject e) => DateTime.Parse(e["occurred_at"].Str()!, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal).AddHours(3);

    static DateTime Day(JsonObject e) => At(e).Date;

    /// <summary>A field of a record, or its last known value from the audit trail once it is deleted.</summary>
    static JsonNode? Known(Store store, string col, string? id, string key)
    {
        if (id == null) return null;
        if (store.Get(col, id) is { } d) return d[key];
        return store.Where("audit", a => a["object_id"].Str() == id).Select(a => a["changes"]?[key])
            .Select(ch => ch?["new"] ?? ch?["old"]).LastOrDefault(v => v != null)?.DeepClone();
    }

    static JsonObject Event(Store store, JsonObject a)
    {
        var model = a["model_name"].Str()!;
        var id = a["object_id"].Str();
        var k = Kinds[model];
        var est = model == "estimate" ? id : null;
        var site = model == "construction_object" ? id : Known(store, "estimates", est, "construction_object").Str();
        var client = model == "client" ? id : Known(store, "construction_objects", site, "client").Str();
        var e = new JsonObject
        {
            ["id"] = a["id"].Str(), ["event_type"] = $"{model}_{a["action"].Str()}", ["occurred_at"] = a["created_at"].Str(),
            ["title"] = $"{a["action_display"].Str()} {k.Noun}", ["description"] = a["object_label"].Str(), ["actor_name"] = a["user_name"].Str(),
            ["client_id"] = client,
            ["client_name"] = client == null ? null
                : $"{Known(store, "clients", client, "last_name").Str()} {Known(store, "clients", client, "first_name").Str()}".Trim(),
            ["construction_object_id"] = site, ["construction_object_name"] = Known(store, "construction_objects", site, "name").Str(),
            ["estimate_id"] = est, ["estimate_title"] = Known(store, "estimates", est, "title").Str(),
            ["amount"] = Known(store, "estimates", est, "total_cost")?.DeepClone(),
            ["target_type"] = model, ["target_id"] = id, ["can_open"] = store.Get(k.Col, id) != null,
            ["icon"] = k.Icon, ["color"] = k.Color
        };
        e["time_label"] = At(e).ToString("HH:mm");
        return e;
    }
}
