// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class AccountingApi
{
    // Accounts, counterparties, articles, incomes, expenses, transfers.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections["accounting"] = "Финансы";
        const string co = "companies/{companyId}/";

        api.MapCrud(co + "accounts/", store, "accounts", "accounting", CompanyScope.Path, new CrudHooks
        {
            Out = (d, _) => { d["current_balance"] = Balance(store, d); return d; },
            Create = (b, _) => { b["initial_balance"] = b["current_balance"].Dec(); b.Remove("current_balance"); return null; },
            Update = (d, b, _) =>
            {
                // A new current balance moves the starting balance by the difference.
                if (b.TryGetPropertyValue("current_balance", out var cb) && b.Remove("current_balance"))
                    b["initial_balance"] = d["initial_balance"].Dec() + cb.Dec() - Balance(store, d);
                return null;
            }
        });
        api.MapGet(co + "accounts/balances/", (string companyId) => Results.Json(new JsonArray(store
            .Where("accounts", a => a["company"].Str() == companyId)
            .Select(a => (JsonNode)new JsonObject { ["account"] = a["id"].Str(), ["account_name"] = a["name"].Str(), ["balance"] = Balance(store, a) })
            .ToArray())));

        api.MapCrud(co + "counterparties/", store, "counterparties", "accounting", CompanyScope.Path);
        api.MapGet(co + "counterparties/{id}/usage/", (string companyId, string id) =>
        {
            if (store.Get("counterparties", id)?["company"].Str() != companyId) return Res.NotFound();
            var bills = Bills(store, companyId).ToList();
            int Count(string col) => store.Where(col, x => x["counterparty"].Str() == id).Count;
            int b = bills.Count(x => x["counterparty"].Str() == id), items = bills.SelectMany(Items).Count(i => i["counterparty"].Str() == id);
            int inc = Count("incomes"), exp = Count("expenses");
            return Results.Json(new JsonObject
            {
                ["counterparty"] = id, ["bills_count"] = b, ["bill_items_count"] = items, ["incomes_count"] = inc,
                ["expenses_count"] = exp, ["operations_count"] = inc + exp, ["has_usage"] = b + items + inc + exp > 0
            });
        });

        api.MapCrud(co + "income-articles/", store, "income_articles", "accounting", CompanyScope.Path);
        api.MapCrud(co + "expense-articles/", store, "expense_articles", "accounting", CompanyScope.Path);

        JsonObject Named(JsonObject d, params string[] links)
        {
            // links: "output=collection:field"
            foreach (var p in links.Select(l => l.Split('=', ':')))
                d[p[0]] = Display(store.Get(p[1], d[p[2]].Str()));
            return d;
        }
        api.MapCrud("accounting/incomes/", store, "incomes", "accounting", CompanyScope.Query, new CrudHooks
        {
            Where = (d, c) => Filter(d, c, "client", "payer_client", "project_client"),
            Out = (d, _) => Named(d, "account_name=accounts:account", "client_display=clients:client", "payer_client_display=clients:payer_client",
                "project_client_display=clients:project_client", "construction_object_name=construction_objects:construction_object",
                "counterparty_display=counterparties:counterparty", "income_article_name=income_articles:income_article")
        });

        JsonNode ExpenseOut(JsonObject d, HttpContext _) => Named(d, "account_name=accounts:account", "counterparty_name=counterparties:counterparty",
            "expense_article_name=expense_articles:expense_article", "client_display=clients:client", "construction_object_name=construction_objects:construction_object");
        var expenses = api.MapCrud("accounting/expenses/", store, "expenses", "accounting", CompanyScope.Query, new CrudHooks
        {
            Where = (d, c) => Filter(d, c, "client")
                && (c.Request.Query["requires_approval"].FirstOrDefault() is not { } ra || d["requires_approval"].Bool() == (ra == "true")),
            Out = ExpenseOut,
            Create = (b, c) => { b["created_by"] = c.MeId(); b["approved_by"] = null; b["approved_at"] = null; return null; }
        });
        expenses.MapPost("{id}/approve/", (HttpContext c, string id) =>
        {
            var d = store.Get("expenses", id);
            if (d == null || d["company"].Str() != c.Request.Query["company_id"].FirstOrDefault()) return Res.NotFound();
            if (!d["requires_approval"].Bool()) return Res.Bad("Расход не требует согласования.");
            var saved = store.Update("expenses", id, new JsonObject { ["approved_by"] = c.MeId(), ["approved_at"] = Store.Now() })!;
            store.Audit(c, d["company"].Str(), "accounting", "update", "expenses", id, id, Store.Diff(d, saved));
            return Results.Json(ExpenseOut(saved, c));
        });

        api.MapCrud("accounting/transfers/", store, "transfers", "accounting", CompanyScope.Query, new CrudHooks
        {
            Where = (d, c) => Filter(d, c),
            Out = (d, _) => Named(d, "from_account_name=accounts:from_account", "to_account_name=accounts:to_account"),
            Create = (b, _) => b["from_account"].Str() == b["to_account"].Str() ? Res.Bad("Счета списания и зачисления должны различаться.") : null
        });
    }

    /// <summary>Name of a linked record: its name, or a client's name.</summary>
    public static string? Display(JsonObject? x) => x == null ? null : x["name"].Str() ?? ClientsApi.Name(x);

    /// <summary>False for an expense still waiting for approval: it has moved no money yet.</summary>
    public static bool Done(JsonObject x) => !x["requires_approval"].Bool() || x["approved_at"] != null;

    public static decimal Sum(IEnumerable<JsonObject> xs) => xs.Sum(x => x["amount"].Dec());

    /// <summary>Starting balance plus incomes and incoming transfers, minus done expenses and outgoing transfers.</summary>
    public static decimal Balance(Store store, JsonObject account)
    {
        var id = account["id"].Str();
        bool On(JsonObject x, string f) => x[f].Str() == id;
        return account["initial_balance"].Dec() + Sum(store.Where("incomes", x => On(x, "account"))) - Sum(store.Where("expenses", x => On(x, "account") && Done(x)))
            + Sum(store.Where("transfers", x => On(x, "to_account"))) - Sum(store.Where("transfers", x => On(x, "from_account")));
    }

    /// <summary>Bills of the company's fund requests.</summary>
    public static IEnumerable<JsonObject> Bills(Store store, string companyId) => store.Where("fund_requests", r => r["company"].Str() == companyId)
        .SelectMany(r => r["bills"] as JsonArray ?? []).OfType<JsonObject>();

    /// <summary>A bill's estimate item entries given as objects.</summary>
    public static IEnumerable<JsonObject> Items(JsonObject bill) => (bill["estimate_item_ids"] as JsonArray ?? []).OfType<JsonObject>();

    /// <summary>date_from/date_to, and the client (any of the given fields), site and estimate filters of the query.</summary>
    public static bool Filter(JsonObject d, HttpContext c, params string[] clientFields)
    {
        string? Q(string k) => c.Request.Query[k].FirstOrDefault();
        bool Is(string? v, string f) => v == null || string.Equals(d[f].Str(), v, StringComparison.OrdinalIgnoreCase);
        var date = d["date"].Str() ?? "";
        date = date.Length > 10 ? date[..10] : date;
        return (Q("date_from") is not { } f || string.CompareOrdinal(date, f) >= 0) && (Q("date_to") is not { } t || string.CompareOrdinal(date, t) <= 0)
            && (Q("client_id") is not { } cl || clientFields.Any(k => Is(cl, k)))
            && Is(Q("construction_object_id"), "construction_object") && Is(Q("estimate_id"), "estimate");
    }
}
