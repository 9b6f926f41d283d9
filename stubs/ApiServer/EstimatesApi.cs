// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class EstimatesApi
{
    // Estimates, their items, workflow, comments, documents and payments.
    const string Col = "estimates", Docs = "estimate_documents", Notes = "estimate_comments", Pays = "estimate_payments";
    static readonly string[] Fields = ["name", "unit", "quantity", "price", "markup_percent", "group_name", "category_name", "resource_type", "work_item"];
    static readonly string[] Nums = ["quantity", "price", "markup_percent"];

    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections[Col] = "Сметы";
        foreach (var (k, v) in new Dictionary<string, string> { ["move_to_work"] = "Передача в работу", ["approve_work"] = "Подтверждение работы",
            ["reject_work"] = "Возврат на доработку", ["approve_changes"] = "Принятие изменений", ["reject_changes"] = "Отклонение изменений",
            ["pay_item"] = "Оплата позиции", ["unpay_item"] = "Отмена оплаты позиции", ["add_document"] = "Загрузка документа",
            ["delete_document"] = "Удаление документа" })
            Store.Actions.TryAdd(k, v);
        string? Q(HttpContext c, string k) => c.Request.Query[k].FirstOrDefault() is { Length: > 0 } v ? v : null;
        JsonObject? Est(HttpContext c, string id) => store.Get(Col, id) is { } e && e["company"].Str() == Q(c, "company_id") ? e : null;
        IResult? NoSite(HttpContext c, string? site) => site == null || store.Get("construction_objects", site)?["company"].Str() == Q(c, "company_id")
            ? null : Res.Bad("Объект не найден.");
        IResult Save(HttpContext c, JsonObject before, JsonObject e, string action)
        {
            e["has_pending_changes"] = Diff(e).Summary["has_changes"]!.DeepClone();
            var d = store.Replace(Col, e["id"].Str()!, e)!;
            store.Audit(c, d["company"].Str(), Col, action, "estimate", d["id"].Str(), d["title"].Str(), Store.Diff(before, d));
            return Results.Json(Out(store, d));
        }
        void Note(HttpContext c, JsonObject e, string? text)
        {
            if (string.IsNullOrWhiteSpace(text)) return;
            var me = c.Me();
            store.Insert(Notes, new JsonObject { ["company"] = e["company"].Str(), ["estimate"] = e["id"].Str(), ["text"] = text,
                ["author_name"] = $"{me["first_name"].Str()} {me["last_name"].Str()}".Trim() });
        }
        // A workflow step: allowed only from the given statuses.
        void Step(string action, string[] from, string refusal, Action<JsonObject, JsonObject, HttpContext> change) =>
            api.MapPost($"estimates/{{id}}/{action}/", async (HttpContext c, string id) =>
            {
                if (Est(c, id) is not { } e) return Res.NotFound();
                if (!from.Contains(e["status"].Str()) || action.EndsWith("changes") && !e["has_pending_changes"].Bool()) return Res.Bad(refusal);
                var before = (JsonObject)e.DeepClone();
                change(e, await Res.Body(c), c);
                return Save(c, before, e, action);
            });

        // The company-wide list answers as a page, a site's list as a bare array: the client reads both shapes.
        api.MapGet("estimates/", (HttpContext c) => Res.List(c, store.Where(Col, e => e["company"].Str() == Q(c, "company_id")
                && (Q(c, "construction_object_id") is not { } s || e["construction_object"].Str() == s) && (Q(c, "status") is not { } st || e["status"].Str() == st))
            .Select(e => (JsonNode?)Out(store, e)), paged: Q(c, "construction_object_id") == null));
        api.MapPost("estimates/", async (HttpContext c) =>
        {
            var b = await Res.Body(c);
            if (Q(c, "company_id") is not { } co) return Res.Bad("Не указана компания.");
            return NoSite(c, b["construction_object"].Str()) ?? Results.Json(Create(store, c, co, b), statusCode: 201);
        });
        api.MapPost("estimates/calculate/", async (HttpContext c) =>
        {
            var b = await Res.Body(c);
            var site = b["construction_object"].Str();
            if (NoSite(c, site ?? "") is { } bad) return bad;
            decimal area = b["heated_area"].Dec(), floors = Math.Max(1, b["floors_count"].Dec()), len = b["building_length"].Dec(), wid = b["building_width"].Dec();
            var rows = new List<(string Group, string Name, string Unit, decimal Qty, decimal Price)>
            {
                ("Фундамент", "Сваи винтовые", "шт", b["piles_count"].Dec(), 3500), ("Фундамент", "Ростверк", "м.п.", b["grillage_length"].Dec(), 4200),
                ("Коробка", "Стены", "м²", 2 * (len + wid) * 3 * floors, 2900), ("Коробка", "Перекрытия", "м²", area, 1800),
                ("Кровля", "Кровля", "м²", len * wid * (b["has_mansard"].Bool() ? 1.4m : 1.2m), 2500)
            };
            if (b["include_internal_engineering"].Bool()) rows.Add(("Инженерия", "Сантехнические точки", "точка", b["wet_points_count"].Dec(), 15000));
            if (b["include_external_engineering"].Bool()) rows.Add(("Инженерия", "Наружные сети", "компл", 1, 180000));
            var e = Create(store, c, Q(c, "company_id")!, new JsonObject
            {
                ["title"] = b["title"].Str(), ["construction_object"] = site, ["unforeseen_expenses_percent"] = b["unforeseen_percent"]?.DeepClone(),
                ["items"] = new JsonArray(rows.Select(r => (JsonNode?)new JsonObject { ["group_name"] = r.Group, ["category_name"] = r.Group,
                    ["name"] = r.Name, ["unit"] = r.Unit, ["quantity"] = Math.Round(r.Qty, 2), ["price"] = r.Price }).ToArray())
            });
            return Results.Json(new JsonObject { ["estimate_id"] = e["id"].Str(), ["title"] = e["title"].Str(),
                ["items_count"] = e["items_count"]!.DeepClone(), ["total_cost"] = e["total_cost"]!.DeepClone() }, statusCode: 201);
        });
        api.MapGet("estimates/{id}/", (HttpContext c, string id) => Est(c, id) is { } e ? Results.Json(Out(store, e)) : Res.NotFound());
        api.MapPut("estimates/{id}/", async (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            var b = await Res.Body(c);
            if (NoSite(c, b["construction_object"].Str()) is { } bad) return bad;
            var before = (JsonObject)e.DeepClone();
            foreach (var k in new[] { "title", "construction_object", "estimate_markup_percent", "unforeseen_expenses_percent", "unforeseen_expenses_amount",
                "discount_percent", "discount_amount" })
                if (b[k] is { } v) e[k] = v.DeepClone();
            if (b["status"].Str() is "draft" or "completed" or "archived") e["status"] = b["status"].Str();
            var known = (e["items"]!.AsArray().Concat(e["approved_items"] as JsonArray ?? [])).Select(i => i!["id"].Str()).ToHashSet();
            e["items"] = Items(b["items"] as JsonArray, known);
            Totals(e);
            return Save(c, before, e, "update");
        });
        api.MapDelete("estimates/{id}/", (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            store.Delete(Col, id);
            foreach (var col in new[] { Docs, Notes, Pays })
                foreach (var d in store.Where(col, d => d["estimate"].Str() == id))
                {
                    store.Delete(col, d["id"].Str()!);
                    if (d["file_id"].Str() is { } file) store.Delete("files", file);
                }
            store.Audit(c, e["company"].Str(), Col, "delete", "estimate", id, e["title"].Str(), Store.Diff(e, null));
            return Results.NoContent();
        });
        api.MapGet("estimates/{id}/items_with_diff/", (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            var (items, summary) = Diff(e);
            return Results.Json(new JsonObject { ["status"] = e["status"].Str(), ["has_pending_changes"] = e["has_pending_changes"].Bool(),
                ["summary"] = summary, ["items"] = items });
        });

        api.MapPost("estimates/{id}/move_to_work/", async (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            if (e["status"].Str() is not ("draft" or "needs_revision")) return Res.Bad("Смету можно передать в работу только из черновика или после доработки.");
            var form = await c.Request.ReadFormAsync();
            if (form.Files["file"] is not { Length: > 0 } file) return Res.Bad("Приложите подписанную смету.");
            AddDoc(store, c, e, "signed", file);
            Note(c, e, form["comment"]);
            var before = (JsonObject)e.DeepClone();
            e["status"] = "in_work_pending";
            return Save(c, before, e, "move_to_work");
        });
        // The approved lines are kept as "approved_items": estimate answers carry the current lines (pending edits included) under "items",
        // while the diff, reject_changes and the accounting view's "items_snapshot" work from the approved ones.
        Step("approve_work", ["in_work_pending"], "Смета не ждёт подтверждения.", (e, _, _) =>
        {
            e["status"] = "active";
            e["revision_comment"] = "";
            e["approved_items"] = e["items"]!.DeepClone();
            e["accounting_items_snapshot"] = e["items"]!.DeepClone();
        });
        Step("reject_work", ["in_work_pending"], "Смета не ждёт подтверждения.", (e, b, c) =>
        {
            e["status"] = "needs_revision";
            e["revision_comment"] = b["comment"].Str() ?? "";
            Note(c, e, b["comment"].Str());
        });
        Step("approve_changes", ["active"], "Нет изменений для подтверждения.", (e, _, _) =>
        {
            e["approved_items"] = e["items"]!.DeepClone();
            e["accounting_items_snapshot"] = e["items"]!.DeepClone();
        });
        Step("reject_changes", ["active"], "Нет изменений для отклонения.", (e, _, _) =>
        {
            e["items"] = e["approved_items"]!.DeepClone();
            Totals(e);
        });
        api.MapGet("estimates/{id}/comments/", (HttpContext c, string id) => Est(c, id) == null ? Res.NotFound()
            : Res.List(c, store.Where(Notes, n => n["estimate"].Str() == id)));

        api.MapGet("estimates/{id}/documents/", (HttpContext c, string id) => Est(c, id) == null ? Res.NotFound()
            : Res.List(c, DocsOf(store, c, id)));
        api.MapPost("estimates/{id}/documents/", async (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            var form = await c.Request.ReadFormAsync();
            if (form.Files["file"] is not { } file) return Res.Bad("Приложите файл.");
            var d = AddDoc(store, c, e, form["type"].FirstOrDefault() ?? "additional", file);
            return Results.Json(DocOut(c, d), statusCode: 201);
        });
        api.MapDelete("estimates/{id}/documents/{docId}/", (HttpContext c, string id, string docId) =>
        {
            if (Est(c, id) is not { } e || store.Get(Docs, docId) is not { } d || d["estimate"].Str() != id) return Res.NotFound();
            store.Delete(Docs, docId);
            store.Delete("files", d["file_id"].Str()!);
            store.Audit(c, e["company"].Str(), Col, "delete_document", "estimate", id, e["title"].Str(), new JsonObject { ["document"] = d["file_name"].Str() });
            return Results.NoContent();
        });
        api.MapGet("estimates/{id}/documents/{docId}/file/", (HttpContext c, string id, string docId) =>
            Est(c, id) != null && store.Get(Docs, docId) is { } d && d["estimate"].Str() == id
                ? Results.File(store.FileBytes(d["file_id"].Str()!) ?? [], "application/octet-stream", d["file_name"].Str()) : Res.NotFound());
        api.MapGet("estimates/{id}/accounting/", (HttpContext c, string id) =>
        {
            if (Est(c, id) is not { } e) return Res.NotFound();
            var a = new JsonObject(new[] { "id", "company", "construction_object", "title", "status", "estimate_markup_percent", "has_pending_changes",
                "accounting_items_snapshot" }.Where(k => e[k] != null).Select(k => KeyValuePair.Create(k, e[k]!.DeepClone())))
            {
                ["items_snapshot"] = (e["approved_items"] ?? e["items"])!.DeepClone(),
                ["changed_item_ids"] = new JsonArray(Diff(e).Items.Where(i => i!["change_state"].Str() != "unchanged").Select(i => (JsonNode?)i!["id"].Str()).ToArray()),
                ["payments"] = new JsonArray(store.Where(Pays, p => p["estimate"].Str() == id).ToArray<JsonNode?>()),
                ["documents"] = new JsonArray(DocsOf(store, c, id).ToArray())
            };
            return Results.Json(a);
        });

        // Paying moves an item's paid total; each move is kept as a payment (an unpay as a negative one).
        foreach (var (route, sign) in new[] { ("pay_item", 1m), ("unpay_item", -1m) })
            api.MapPost($"estimates/{{id}}/{route}/", async (HttpContext c, string id) =>
            {
                if (Est(c, id) is not { } e) return Res.NotFound();
                var b = await Res.Body(c);
                var item = b["item_id"].Str();
                decimal amount = b["amount"].Dec(), paid = store.Where(Pays, p => p["estimate"].Str() == id && p["item_id"].Str() == item).Sum(p => p["amount"].Dec());
                if (!e["items"]!.AsArray().Concat(e["accounting_items_snapshot"] as JsonArray ?? []).Any(i => i!["id"].Str() == item)) return Res.Bad("Позиция не найдена.");
                if (amount <= 0 || sign < 0 && amount > paid) return Res.Bad(sign > 0 ? "Укажите сумму оплаты." : "Сумма больше оплаченной.");
                store.Insert(Pays, new JsonObject { ["company"] = e["company"].Str(), ["estimate"] = id, ["item_id"] = item, ["amount"] = sign * amount,
                    ["date"] = b["date"].Str() ?? DateTime.UtcNow.ToString("yyyy-MM-dd"), ["comment"] = b["comment"].Str() });
                store.Audit(c, e["company"].Str(), Col, route, "estimate", id, e["title"].Str(), new JsonObject { ["item_id"] = item, ["amount"] = sign * amount });
                return Results.Json(new JsonObject { ["item_id"] = item, ["paid_amount"] = paid + sign * amount });
            });
    }

    /// <summary>Stores a new estimate from a body in the client's create shape, with item ids and totals; audits it; returns it for output.</summary>
    public static JsonObject Create(Store store, HttpContext ctx, string companyId, JsonObject body)
    {
        var e = new JsonObject();
        foreach (var k in new[] { "title", "construction_object", "status", "estimate_markup_percent", "unforeseen_expenses_percent",
            "unforeseen_expenses_amount", "discount_percent", "discount_amount" })
            if (body[k] is { } v) e[k] = v.DeepClone();
        e["company"] = companyId;
        e["title"] = e["title"].Str() ?? "";
        e["status"] = e["status"].Str() is "draft" or "completed" or "archived" ? e["status"].Str() : "draft";
        e["revision_comment"] = "";
        e["items"] = Items(body["items"] as JsonArray, []);
        e["accounting_items_snapshot"] = new JsonArray();
        e["has_pending_changes"] = false;
        Totals(e);
        var d = store.Insert(Col, e);
        store.Audit(ctx, companyId, Col, "create", "estimate", d["id"].Str(), d["title"].Str(), Store.Diff(null, d));
        return Out(store, d);
    }

    /// <summary>The items' fields with ids (kept when known, else new) and costs; deleted lines dropped.</summary>
    static JsonArray Items(JsonArray? items, HashSet<string?> known)
    {
        var list = new JsonArray();
        foreach (var n in (items ?? []).OfType<JsonObject>().Where(i => !i["is_deleted"].Bool()))
        {
            var i = new JsonObject(Fields.Where(n.ContainsKey).Select(k => KeyValuePair.Create(k, n[k]?.DeepClone())));
            i["id"] = n["id"].Str() is { } id && known.Contains(id) ? id : Guid.NewGuid().ToString();
            decimal q = n["quantity"].Dec(), p = n["price"].Dec(), m = n["markup_percent"].Dec();
            i["cost"] = q * p;
            i["total_cost"] = q * p * (1 + m / 100m);
            list.Add(i);
        }
        return list;
    }

    /// <summary>Totals as the client's models compute them; a set percent gives its amount.</summary>
    static void Totals(JsonObject e)
    {
        var items = e["items"]!.AsArray();
        decimal cost = items.Sum(i => i!["cost"].Dec()), lines = items.Sum(i => i!["total_cost"].Dec());
        decimal up = e["unforeseen_expenses_percent"].Dec(), dp = e["discount_percent"].Dec(), mp = e["estimate_markup_percent"].Dec();
        var total = lines * (1 + mp / 100m);
        e["estimate_markup_percent"] = mp;
        e["estimate_markup_multiplier"] = 1 + mp / 100m;
        e["base_cost"] = cost;
        e["cost_without_estimate_markup"] = lines;
        e["total_cost"] = total;
        e["total_markup_amount"] = total - cost;
        e["unforeseen_expenses_percent"] = up;
        e["unforeseen_expenses_amount"] = up > 0 ? Math.Round(total * up / 100m, 2) : e["unforeseen_expenses_amount"].Dec();
        e["discount_percent"] = dp;
        e["discount_amount"] = dp > 0 ? Math.Round(total * dp / 100m, 2) : e["discount_amount"].Dec();
        e["final_total_cost"] = total + e["unforeseen_expenses_amount"].Dec() - e["discount_amount"].Dec();
        e["items_count"] = items.Count;
    }

    /// <summary>Items against the approved snapshot (all unchanged before approval), with the old values of changed fields, and the counts.</summary>
    static (JsonArray Items, JsonObject Summary) Diff(JsonObject e)
    {
        var snap = e["approved_items"] as JsonArray;
        var list = new JsonArray();
        foreach (var i in e["items"]!.AsArray().Select(n => (JsonObject)n!.DeepClone()))
        {
            var old = snap?.FirstOrDefault(o => o!["id"].Str() == i["id"].Str());
            var changed = new JsonObject(Fields.Where(f => old != null && (Nums.Contains(f) ? old[f].Dec() != i[f].Dec() : old[f].Str() != i[f].Str()))
                .Select(f => KeyValuePair.Create(f, old![f]?.DeepClone())));
            i["change_state"] = snap == null ? "unchanged" : old == null ? "added" : changed.Count > 0 ? "modified" : "unchanged";
            i["changed_fields"] = changed;
            i["is_deleted"] = false;
            list.Add(i);
        }
        foreach (var o in (snap ?? []).Where(o => !e["items"]!.AsArray().Any(i => i!["id"].Str() == o!["id"].Str())))
        {
            var i = (JsonObject)o!.DeepClone();
            i["change_state"] = "deleted";
            i["is_deleted"] = true;
            list.Add(i);
        }
        int Count(string s) => list.Count(i => i!["change_state"].Str() == s);
        var summary = new JsonObject { ["total"] = list.Count, ["added"] = Count("added"), ["modified"] = Count("modified"),
            ["deleted"] = Count("deleted"), ["unchanged"] = Count("unchanged"), ["has_changes"] = list.Count != Count("unchanged") };
        return (list, summary);
    }

    static JsonObject AddDoc(Store store, HttpContext c, JsonObject e, string type, IFormFile file)
    {
        using var ms = new MemoryStream();
        file.CopyTo(ms);
        var f = store.SaveFile(e["company"].Str()!, file.FileName, ms.ToArray(), "estimates");
        var d = store.Insert(Docs, new JsonObject { ["company"] = e["company"].Str(), ["estimate"] = e["id"].Str(), ["type"] = type,
            ["file_id"] = f["id"].Str(), ["file_name"] = file.FileName, ["uploaded_at"] = Store.Now() });
        store.Audit(c, e["company"].Str(), Col, "add_document", "estimate", e["id"].Str(), e["title"].Str(), new JsonObject { ["document"] = file.FileName });
        return d;
    }

    static JsonNode DocOut(HttpContext c, JsonObject d)
    {
        d["file"] = $"{c.Request.Scheme}://{c.Request.Host}/api/v1/estimates/{d["estimate"].Str()}/documents/{d["id"].Str()}/file/?company_id={d["company"].Str()}";
        return d;
    }

    static IEnumerable<JsonNode?> DocsOf(Store store, HttpContext c, string id) => store.Where(Docs, d => d["estimate"].Str() == id).Select(d => DocOut(c, d));

    /// <summary>The estimate with the names of its site and client.</summary>
    static JsonObject Out(Store store, JsonObject e)
    {
        var site = store.Get("construction_objects", e["construction_object"].Str());
        var client = store.Get("clients", site?["client"].Str());
        e["construction_object_name"] = site?["name"].Str();
        e["construction_object_address"] = site?["address"].Str();
        e["client_name"] = client == null ? null : ClientsApi.Name(client);
        e["client_phone"] = client?["phone"].Str();
        e["client_email"] = client?["email"].Str();
        e["has_documents"] = store.Find(Docs, d => d["estimate"].Str() == e["id"].Str()) != null;
        return e;
    }
}
