// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class FundRequestsApi
{
    const string Col = "fund_requests", Sec = "fund_requests";

    static readonly Dictionary<string, string> Ru = new()
    {
        ["Draft"] = "Новая", ["Submitted"] = "Подана", ["Approved"] = "Одобрена", ["Rejected"] = "Отклонена", ["ForRevision"] = "На доработку",
        ["DeferredPayment"] = "Отложенный платеж", ["Paid"] = "Оплачена", ["PartiallyPaid"] = "Частично оплачена"
    };

    // Fund requests and their bills (kept inside the request), access list, bill documents, status actions, payments.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections[Sec] = "Заявки на оплату";

        string? Name(string col, JsonNode? id) => AccountingApi.Display(store.Get(col, id.Str()));

        JsonObject Out(JsonObject d)
        {
            foreach (var b in Bills(d))
            {
                b["request_id"] = d["id"]!.DeepClone();
                b["client_name"] = Name("clients", b["client"]);
                b["construction_object_name"] = Name("construction_objects", b["construction_object"]);
                b["estimate_title"] = store.Get("estimates", b["estimate"].Str())?["title"]?.DeepClone();
                if (string.IsNullOrEmpty(b["counterparty_name"].Str())) b["counterparty_name"] = Name("counterparties", b["counterparty"]);
                b["expenses"] = new JsonArray(store.Where("expenses", e => e["fund_request_bill"].Str() == b["id"].Str()).ToArray<JsonNode?>());
            }
            return d;
        }

        JsonObject? Request(HttpContext c, string id)
            => store.Get(Col, id) is { } d && d["company"].Str() == c.Request.Query["company_id"].ToString() ? d : null;

        // Changes one bill; the request takes the bills' status when they all agree.
        IResult Bill(HttpContext c, string id, string? billId, Func<JsonObject, JsonObject, IResult?> change, bool billOut = false)
        {
            if (Request(c, id) is not { } r) return Res.NotFound();
            var bills = Bills(r);
            if (bills.Find(x => x["id"].Str() == billId) is not { } bill) return Res.Detail(404, "Счет не найден.");
            var before = (JsonObject)bill.DeepClone();
            if (change(r, bill) is { } bad) return bad;
            if (bills.Select(x => x["status"].Str()).Distinct().ToList() is [var st]) r["status"] = st;
            var saved = Out(store.Replace(Col, id, r)!);
            store.Audit(c, r["company"].Str(), Sec, "update", "fund_request_bill", billId, bill["title"].Str() ?? r["title"].Str(), Store.Diff(before, bill));
            return Results.Json(billOut ? Bills(saved).First(x => x["id"].Str() == billId) : saved);
        }

        IResult Move(HttpContext c, string id, JsonObject p, string to, params string[] from) => Bill(c, id, p["bill"].Str(), (_, b) =>
        {
            if (!from.Contains(b["status"].Str())) return Res.Bad($"Действие недоступно: счет в статусе «{Ru.GetValueOrDefault(b["status"].Str() ?? "")}».");
            b["status"] = to;
            if (p["comment"] != null) b["reject_comment"] = p["comment"]!.DeepClone();
            return null;
        });

        var g = api.MapCrud("fund_requests/", store, Col, Sec, CompanyScope.Query, new CrudHooks
        {
            Model = "fund_request",
            Out = (d, _) => Out(d),
            Create = (b, c) =>
            {
                if (b["bills"] is not JsonArray { Count: > 0 } bills) return Res.Bad("Нужно добавить минимум 1 счет.");
                if (bills.Any(x => x!["amount"].Dec() <= 0)) return Res.Bad("Сумма счета должна быть больше нуля.");
                var st = b["status"].Str() ?? "Submitted";
                if (st is not ("Draft" or "Submitted")) return Res.Bad("Новая заявка может быть только новой или поданной.");
                b["status"] = st;
                b["created_by"] = c.MeId();
                b["bills"] = new JsonArray(bills.Select(x => (JsonNode?)NewBill(x!.AsObject(), st)).ToArray());
                return null;
            },
            Update = (d, b, c) =>
            {
                b["status"] = d["status"]?.DeepClone();
                b["created_by"] = d["created_by"]?.DeepClone();
                var bills = Bills(d);
                foreach (var ch in (b["bills"] as JsonArray ?? []).Select(x => x!.AsObject()))
                {
                    if (ch["id"].Str() is not { } billId) { bills.Add(NewBill(ch, d["status"].Str()!)); continue; }
                    if (bills.Find(x => x["id"].Str() == billId) is not { } bill) return Res.Detail(404, "Счет не найден.");
                    if (bill["paid_amount"].Dec() > 0) return Res.Bad("Оплаченный счет нельзя изменить.");
                    if (ch["is_deleted"].Bool()) { bills.Remove(bill); continue; }
                    if (ch["clear_deferred_payment_date"].Bool()) bill["deferred_payment_date"] = null;
                    foreach (var (k, v) in ch)
                        if (k is not ("id" or "is_deleted" or "clear_deferred_payment_date")) bill[k] = v?.DeepClone();
                }
                if (bills.Count == 0) return Res.Bad("Нужно добавить минимум 1 счет.");
                b["bills"] = new JsonArray(bills.Select(x => x.DeepClone()).ToArray());
                return null;
            },
            Delete = (d, c) =>
            {
                var billId = c.Request.Query["bill_id"].FirstOrDefault();
                var bills = Bills(d);
                var gone = bills.Where(x => billId == null || x["id"].Str() == billId).ToList();
                if (gone.Count == 0) return Res.Detail(404, "Счет не найден.");
                if (gone.Any(x => x["paid_amount"].Dec() > 0)) return Res.Bad("Оплаченный счет нельзя удалить.");
                if (billId == null || bills.Count == 1) return null;
                store.Update(Col, d["id"].Str()!, new JsonObject { ["bills"] = new JsonArray(bills.Except(gone).Select(x => x.DeepClone()).ToArray()) });
                store.Audit(c, d["company"].Str(), Sec, "delete", "fund_request_bill", billId, gone[0]["title"].Str() ?? d["title"].Str());
                return Results.NoContent();
            },
            Where = (d, c) =>
            {
                var q = c.Request.Query;
                string status = q["bill_status"].ToString(), s = q["search"].ToString(), from = q["date_from"].ToString(), to = q["date_to"].ToString();
                var day = d["created_at"].Str()![..10];
                var bills = Bills(d);
                return (status == "" || bills.Any(b => b["status"].Str() == status))
                    && (s == "" || bills.SelectMany(b => new[] { b["title"], b["counterparty_name"], b["comment"] }).Append(d["title"]).Append(d["comment"])
                        .Any(n => n.Str()?.Contains(s, StringComparison.OrdinalIgnoreCase) == true))
                    && (from == "" || string.CompareOrdinal(day, from) >= 0) && (to == "" || string.CompareOrdinal(day, to) <= 0);
            }
        });

        g.MapPost("{id}/approve/", async (HttpContext c, string id) => Move(c, id, await Res.Body(c), "Approved", "Submitted"));
        g.MapPost("{id}/reject/", async (HttpContext c, string id) => Move(c, id, await Res.Body(c), "Rejected", "Submitted"));
        g.MapPost("{id}/send_for_revision/", async (HttpContext c, string id) => Move(c, id, await Res.Body(c), "ForRevision", "Submitted"));
        g.MapPost("{id}/resubmit/", async (HttpContext c, string id) => Move(c, id, await Res.Body(c), "Submitted", "ForRevision", "Draft"));

        g.MapPost("{id}/bills/{billId}/mark_paid/", async (HttpContext c, string id, string billId) =>
        {
            var p = await Res.Body(c);
            return Bill(c, id, billId, (r, b) =>
            {
                if (b["status"].Str() is not ("Approved" or "DeferredPayment" or "PartiallyPaid"))
                    return Res.Bad($"Оплатить можно только одобренный счет, а этот в статусе «{Ru.GetValueOrDefault(b["status"].Str() ?? "")}».");
                var account = store.Get("accounts", p["account_id"].Str());
                if (account == null || account["company"].Str() != r["company"].Str()) return Res.Bad("Счет списания не найден.");
                b["paid_comment"] = p["comment"]?.DeepClone();
                if (p["is_deferred_payment"].Bool())
                {
                    if (string.IsNullOrEmpty(p["deferred_payment_date"].Str())) return Res.Bad("Укажите дату отложенного платежа.");
                    b["status"] = "DeferredPayment";
                    b["deferred_payment_date"] = p["deferred_payment_date"]!.DeepClone();
                    return null;
                }
                decimal amount = p["paid_amount"].Dec(), paid = b["paid_amount"].Dec() + amount;
                if (amount <= 0 || paid > b["amount"].Dec()) return Res.Bad("Сумма оплаты должна быть больше нуля и не больше остатка по счету.");
                b["paid_amount"] = paid;
                b["paid_at"] = p["paid_at"]?.DeepClone() ?? Store.Now();
                b["status"] = paid < b["amount"].Dec() ? "PartiallyPaid" : "Paid";
                b["deferred_payment_date"] = null;
                var e = store.Insert("expenses", new JsonObject
                {
                    ["company"] = r["company"]!.DeepClone(), ["account"] = account["id"]!.DeepClone(), ["account_name"] = account["name"]?.DeepClone(),
                    ["amount"] = amount, ["date"] = b["paid_at"].Str()![..10], ["fund_request_bill"] = b["id"]!.DeepClone(),
                    ["counterparty"] = (p["counterparty_id"] ?? b["counterparty"])?.DeepClone(), ["counterparty_name"] = b["counterparty_name"]?.DeepClone(),
                    ["client"] = b["client"]?.DeepClone(), ["construction_object"] = b["construction_object"]?.DeepClone(), ["estimate"] = b["estimate"]?.DeepClone(),
                    ["payment_status"] = "paid", ["comment"] = p["comment"].Str() ?? "", ["description"] = b["title"].Str() ?? r["title"].Str() ?? "",
                    ["expense_type"] = b["estimate"] == null ? "operational" : "project", ["is_cash"] = b["payment_method"].Str() != "NonCash",
                    ["created_by"] = c.MeId()
                });
                store.Audit(c, r["company"].Str(), "accounting", "create", "expenses", e["id"].Str(), e["description"].Str(), Store.Diff(null, e));
                return null;
            }, true);
        });

        g.MapPost("{id}/bills/{billId}/documents/", async (HttpContext c, string id, string billId) =>
        {
            var form = await c.Request.ReadFormAsync();
            if (form.Files.Count == 0) return Res.Bad("Файлы не переданы.");
            var files = new List<(string Name, byte[] Bytes)>();
            foreach (var f in form.Files)
            {
                using var ms = new MemoryStream();
                await f.CopyToAsync(ms);
                files.Add((f.FileName, ms.ToArray()));
            }
            return Bill(c, id, billId, (r, b) =>
            {
                var docs = b["documents"] as JsonArray ?? [];
                foreach (var (name, bytes) in files)
                {
                    var fid = store.SaveFile(r["company"].Str()!, name, bytes, Sec)["id"].Str();
                    docs.Add(new JsonObject
                    {
                        ["id"] = fid, ["kind"] = c.Request.Query["kind"].FirstOrDefault() ?? "invoice", ["file_name"] = name,
                        ["file"] = $"/api/v1/accounting/fund-request-documents/{fid}/download/", ["uploaded_at"] = Store.Now()
                    });
                }
                b["documents"] = docs.DeepClone();
                return null;
            }, true);
        });

        api.MapGet("accounting/fund-request-documents/{id}/download/", (HttpContext c, string id) =>
            store.Get("files", id) is { } f && f["module"].Str() == Sec && f["company"].Str() == c.Request.Query["company_id"].ToString()
                ? Results.File(store.FileBytes(id)!, "application/octet-stream", f["name"].Str()) : Res.NotFound());

        JsonArray Access(string id) => new(store.Where("fund_request_access", a => a["request"].Str() == id)
            .Select(a => (JsonNode?)new JsonObject { ["user"] = a["user"]!.DeepClone(), ["user_name"] = Name("users", a["user"]) }).ToArray());

        g.MapGet("{id}/access/", (HttpContext c, string id) => Request(c, id) == null ? Res.NotFound() : Results.Json(Access(id)));
        g.MapPost("{id}/access/", async (HttpContext c, string id) =>
        {
            var user = (await Res.Body(c))["user"].Str();
            if (Request(c, id) is not { } r) return Res.NotFound();
            var company = r["company"].Str()!;
            if (user == null || store.Member(company, user) == null) return Res.Bad("Пользователь не состоит в компании.");
            if (store.Find("fund_request_access", a => a["request"].Str() == id && a["user"].Str() == user) == null)
            {
                var a = store.Insert("fund_request_access", new JsonObject { ["company"] = company, ["request"] = id, ["user"] = user });
                store.Audit(c, company, Sec, "create", "fund_request_access", a["id"].Str(), Name("users", user));
            }
            return Results.Json(Access(id));
        });
        g.MapDelete("{id}/access/{userId}/", (HttpContext c, string id, string userId) =>
        {
            if (Request(c, id) is not { } r
                || store.Find("fund_request_access", a => a["request"].Str() == id && a["user"].Str() == userId) is not { } a) return Res.NotFound();
            store.Delete("fund_request_access", a["id"].Str()!);
            store.Audit(c, r["company"].Str(), Sec, "delete", "fund_request_access", a["id"].Str(), Name("users", userId));
            return Results.Json(Access(id));
        });

        // Billed and paid amounts per estimate item over the company's bills on the estimate (rejected and excluded bills left out).
        g.MapGet("estimate_billed_summary/", (HttpContext c) =>
        {
            var q = c.Request.Query;
            string company = q["company_id"].ToString(), estimate = q["estimate_id"].ToString(), exclude = q["exclude_bill_id"].ToString();
            if (store.Get("estimates", estimate) is not { } est || est["company"].Str() != company) return Res.NotFound();
            var bills = store.Where(Col, d => d["company"].Str() == company).SelectMany(Bills)
                .Where(b => b["estimate"].Str() == estimate && b["id"].Str() != exclude && b["status"].Str() != "Rejected").ToList();
            var items = new JsonObject();
            foreach (var b in bills)
            {
                var lines = b["estimate_item_ids"] as JsonArray ?? [];
                decimal amount = b["amount"].Dec(), share = amount > 0 ? b["paid_amount"].Dec() / amount : 0;
                foreach (var line in lines)
                {
                    var obj = line as JsonObject;
                    var key = (obj?["estimate_item_id"] ?? line).Str()!;
                    decimal billed = obj == null ? amount / lines.Count : obj["amount"].Dec(), qty = obj?["quantity"].Dec() ?? 0;
                    var s = items[key] as JsonObject ?? (JsonObject)(items[key] = new JsonObject { ["billed_amount"] = 0m, ["billed_quantity"] = 0m, ["paid_amount"] = 0m, ["details"] = new JsonArray() });
                    s["billed_amount"] = s["billed_amount"].Dec() + billed;
                    s["billed_quantity"] = s["billed_quantity"].Dec() + qty;
                    s["paid_amount"] = s["paid_amount"].Dec() + billed * share;
                    s["details"]!.AsArray().Add(new JsonObject
                    {
                        ["billed_amount"] = billed, ["billed_quantity"] = qty, ["comment"] = (obj?["comment"] ?? b["comment"])?.DeepClone(),
                        ["billing_percent"] = b["billing_percent"]?.DeepClone(), ["status"] = b["status"]!.DeepClone(),
                        ["counterparty"] = (obj?["counterparty"] ?? b["counterparty"])?.DeepClone(), ["counterparty_name"] = b["counterparty_name"]?.DeepClone(),
                        ["group_key"] = b["id"]!.DeepClone()
                    });
                }
            }
            return Results.Json(new JsonObject
            {
                ["total_billed"] = bills.Sum(b => b["amount"].Dec()), ["total_paid"] = bills.Sum(b => b["paid_amount"].Dec()), ["items"] = items
            });
        });
    }

    public static List<JsonObject> Bills(JsonObject d) => (d["bills"] as JsonArray ?? []).Select(x => x!.AsObject()).ToList();

    static JsonObject NewBill(JsonObject src, string status)
    {
        var b = (JsonObject)src.DeepClone();
        foreach (var k in new[] { "client", "construction_object", "estimate" })
            if (b.Remove(k + "_id", out var v)) b[k] = v;
        b.Remove("is_deleted");
        b["id"] = Guid.NewGuid().ToString();
        b["status"] = status;
        b["paid_amount"] = 0;
        b["reserved_amount"] = 0;
        b["estimate_item_ids"] ??= new JsonArray();
        b["documents"] = new JsonArray();
        return b;
    }
}
