// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using System.Globalization;

namespace ApiServer;

public static class HistoryApi
{
    // Client history: the audit entries of clients, sites and estimates, and of the bills on the estimates, with their linked records.
    // Each kind has the colour of the client's legend; estimate status changes and payments have their own.
    static readonly Dictionary<string, (string Col, string Noun, string Icon, string Color)> Kinds = new()
    {
        ["client"] = ("clients", "клиента", "К", "#2f80ed"),
        ["construction_object"] = ("construction_objects", "объекта", "О", "#119da4"),
        ["estimate"] = ("estimates", "сметы", "С", "#7c3aed")
    };
    const string StatusColor = "#16a34a", BillColor = "#f97316", PaymentColor = "#27ae60", BillIcon = "Сч", PaymentIcon = "₽";

    /// <summary>A bill's new status (other than paid): the event's action and title.</summary>
    static readonly Dictionary<string, (string Action, string Title)> BillSteps = new()
    {
        ["Approved"] = ("approve", "Одобрение счета"), ["Rejected"] = ("reject", "Отклонение счета"),
        ["ForRevision"] = ("send_for_revision", "Возврат счета на доработку"), ["Submitted"] = ("resubmit", "Повторная подача счета"),
        ["DeferredPayment"] = ("defer_payment", "Отсрочка оплаты счета")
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
            var audit = store.Where("audit", a => a["company"].Str() == company);
            var events = audit.SelectMany(a => Events(store, a, audit))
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

    /// <summary>The events of one audit entry: a client, site or estimate event (an item payment among them), the bills a fund request
    /// adds on an estimate, or a bill's decision or payment.</summary>
    static IEnumerable<JsonObject> Events(Store store, JsonObject a, List<JsonObject> audit)
    {
        string model = a["model_name"].Str()!, action = a["action"].Str()!, id = a["object_id"].Str()!;
        var ch = a["changes"]!;
        if (Kinds.TryGetValue(model, out var k))
        {
            var est = model == "estimate" ? id : null;
            var paid = action is "pay_item" or "unpay_item";
            var status = action is "move_to_work" or "approve_work" or "reject_work" || action == "update" && ch["status"] != null;
            yield return Event(store, a, $"{model}_{action}", $"{a["action_display"].Str()} {k.Noun}", est,
                model == "construction_object" ? id : null, model == "client" ? id : null,
                paid ? ch["amount"] : Known(store, "estimates", est, "total_cost"), model, id, store.Get(k.Col, id) != null,
                paid ? PaymentIcon : k.Icon, paid ? PaymentColor : status ? StatusColor : k.Color);
        }
        else if (model == "fund_request")
        {
            var old = BillsIn(a, "old").Select(b => b["id"].Str()).ToHashSet();
            foreach (var b in BillsIn(a, "new").Where(b => b["estimate"] != null && !old.Contains(b["id"].Str())))
                yield return Bill(store, a, "bill_create", "Создание счета", id, b, b["amount"], BillIcon, BillColor);
        }
        else if (model == "fund_request_bill" && action == "update" && BillOf(audit, id) is ({ } request, { } bill) && bill["estimate"] != null)
        {
            if (ch["paid_amount"] is { } pay)
                yield return Bill(store, a, "bill_pay", "Оплата счета", request, bill, pay["new"].Dec() - pay["old"].Dec(), PaymentIcon, PaymentColor);
            else if (ch["status"]?["new"].Str() is { } st && BillSteps.TryGetValue(st, out var step))
                yield return Bill(store, a, $"bill_{step.Action}", step.Title, request, bill, bill["amount"], BillIcon, BillColor);
        }
    }

    /// <summary>The bills of a fund request audit entry, before ("old") or after ("new") the write.</summary>
    static IEnumerable<JsonObject> BillsIn(JsonObject a, string side) => (a["changes"]?["bills"]?[side] as JsonArray ?? []).OfType<JsonObject>();

    /// <summary>The request id and last known state of a bill, from the fund request writes that carried it.</summary>
    static (string? Request, JsonObject? Bill) BillOf(List<JsonObject> audit, string billId) => audit
        .Where(a => a["model_name"].Str() == "fund_request")
        .Select(a => (a["object_id"].Str(), BillsIn(a, "new").FirstOrDefault(b => b["id"].Str() == billId)))
        .LastOrDefault(x => x.Item2 != null);

    static JsonObject Bill(Store store, JsonObject a, string type, string title, string? request, JsonObject bill, JsonNode? amount, string icon, string color)
    {
        var id = bill["id"].Str();
        var open = store.Get("fund_requests", request) is { } r && FundRequestsApi.Bills(r).Any(b => b["id"].Str() == id);
        var e = Event(store, a, type, title, bill["estimate"].Str(), null, null, amount, "bill", id, open, icon, color);
        e["id"] = $"{a["id"].Str()}:{id}";
        e["description"] = bill["title"].Str() ?? a["object_label"].Str();
        e["fund_request_id"] = request;
        e["fund_request_bill_id"] = id;
        return e;
    }

    /// <summary>An event of an audit entry; the site follows from the estimate, and the client from the site, when not given.</summary>
    static JsonObject Event(Store store, JsonObject a, string type, string title, string? est, string? site, string? client, JsonNode? amount,
        string target, string? targetId, bool canOpen, string icon, string color)
    {
        site ??= Known(store, "estimates", est, "construction_object").Str();
        client ??= Known(store, "construction_objects", site, "client").Str();
        var e = new JsonObject
        {
            ["id"] = a["id"].Str(), ["event_type"] = type, ["occurred_at"] = a["created_at"].Str(),
            ["title"] = title, ["description"] = a["object_label"].Str(), ["actor_name"] = a["user_name"].Str(),
            ["client_id"] = client,
            ["client_name"] = client == null ? null
                : $"{Known(store, "clients", client, "last_name").Str()} {Known(store, "clients", client, "first_name").Str()}".Trim(),
            ["construction_object_id"] = site, ["construction_object_name"] = Known(store, "construction_objects", site, "name").Str(),
            ["estimate_id"] = est, ["estimate_title"] = Known(store, "estimates", est, "title").Str(),
            ["amount"] = amount?.DeepClone(),
            ["target_type"] = target, ["target_id"] = targetId, ["can_open"] = canOpen,
            ["icon"] = icon, ["color"] = color
        };
        e["time_label"] = At(e).ToString("HH:mm");
        return e;
    }
}
