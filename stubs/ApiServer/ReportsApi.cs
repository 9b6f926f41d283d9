// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using static ApiServer.AccountingApi;

namespace ApiServer;

public static class ReportsApi
{
    // Profitability, owner, P&L and salary reports, computed from estimates, fund request bills, incomes and expenses.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        // A report of the ?company_id= company.
        void Report(string route, Func<HttpContext, string, IResult> make) => api.MapGet("reports/" + route, (HttpContext c) =>
            c.Request.Query["company_id"].FirstOrDefault() is { } id ? make(c, id) : Res.Bad("Не указана компания."));
        List<JsonObject> Of(string col, string company) => store.Where(col, d => d["company"].Str() == company);
        (JsonObject? Site, JsonObject? Client) Links(JsonObject e)
        {
            var site = store.Get("construction_objects", e["construction_object"].Str());
            return (site, store.Get("clients", site?["client"].Str()));
        }
        JsonObject EstimateFigures(JsonObject e, string company)
        {
            var id = e["id"].Str();
            return Figures(e["total_cost"].Dec(), Live(e).Sum(i => i["quantity"].Dec() * i["price"].Dec()),
                Sum(Of("incomes", company).Where(x => x["estimate"].Str() == id)), Sum(Of("expenses", company).Where(x => x["estimate"].Str() == id && Done(x))),
                Bills(store, company).Where(b => b["estimate"].Str() == id).Select(b => (b, b["amount"].Dec())), e["status"].Str() == "completed");
        }

        Report("project-profitability/", (c, company) => Res.List(c, Of("estimates", company).Select(e =>
        {
            var (site, client) = Links(e);
            var f = EstimateFigures(e, company);
            decimal income = f["fact_income"].Dec(), expense = f["fact_cost"].Dec();
            return (JsonNode)new JsonObject
            {
                ["estimate_id"] = e["id"].Str(), ["estimate_title"] = e["title"].Str(), ["client_name"] = Display(client) ?? "",
                ["construction_object_name"] = Display(site) ?? "", ["income"] = income, ["expense"] = expense,
                ["profit"] = income - expense, ["margin_percent"] = Pct(income - expense, income)
            };
        })));

        Report("owner-projects/", (c, company) =>
        {
            string? Q(string k) => c.Request.Query[k].FirstOrDefault();
            var rows = new List<JsonObject>();
            foreach (var e in Of("estimates", company))
            {
                var (site, client) = Links(e);
                if (Q("client_id") is { } cl && client?["id"].Str() != cl || Q("construction_object_id") is { } so && site?["id"].Str() != so
                    || Q("estimate_id") is { } es && e["id"].Str() != es || Q("active_clients_only") == "true" && client != null && ClientsApi.Status(store, client) is "archived" or "1"
                    || Q("active_estimates_only") == "true" && e["status"].Str() is "completed" or "archived")
                    continue;
                var r = EstimateFigures(e, company);
                bool Has(string k) => r[k].Dec() > 0;
                rows.Add(With(r, new JsonObject
                {
                    ["row_id"] = e["id"].Str(), ["estimate_id"] = e["id"].Str(), ["row_type"] = "estimate", ["title"] = e["title"].Str(),
                    ["subtitle"] = Display(site) ?? "", ["construction_object_name"] = Display(site) ?? "", ["construction_object_id"] = site?["id"].Str(),
                    ["client_id"] = client?["id"].Str(), ["client_name"] = Display(client) ?? "", ["has_overrun"] = Has("overrun_amount"),
                    ["has_cash_gap"] = Has("cash_gap_amount"), ["has_pending_approval"] = Has("pending_approval_cost"),
                    ["has_outstanding_liabilities"] = Has("outstanding_liabilities"), ["is_problem"] = Has("overrun_amount") || Has("cash_gap_amount")
                }));
            }
            var summary = new JsonObject();
            foreach (var (k, _) in Figures(0, 0, 0, 0, [], false))
                summary[k] = rows.Sum(r => r[k].Dec());
            return Results.Json(new JsonObject { ["summary"] = Percents(summary), ["rows"] = new JsonArray(rows.ToArray()) });
        });

        Report("owner-estimate-items/", (c, company) =>
        {
            var e = store.Get("estimates", c.Request.Query["estimate_id"].FirstOrDefault());
            if (e?["company"].Str() != company) return Res.NotFound();
            var items = Live(e).ToList();
            var ids = items.Select(i => i["id"].Str()).ToHashSet();
            var bills = Bills(store, company).Where(b => b["estimate"].Str() == e["id"].Str()).ToList();
            var expenses = Of("expenses", company).Where(x => x["estimate"].Str() == e["id"].Str() && Done(x)).ToList();
            bool done = e["status"].Str() == "completed";
            // An expense paid on a bill falls on the bill's items in their shares.
            JsonObject? BillOf(JsonObject x) => bills.Find(b => b["id"].Str() == x["fund_request_bill"].Str() && b["amount"].Dec() > 0);
            decimal Fact(string? id) => expenses.Sum(x => x["item_id"].Str() == id ? x["amount"].Dec()
                : BillOf(x) is { } b ? x["amount"].Dec() * Share(b, id) / b["amount"].Dec() : 0);
            var rows = items.Select(i =>
            {
                var id = i["id"].Str();
                decimal q = i["quantity"].Dec(), p = i["price"].Dec();
                var r = Figures(i["total_cost"].Dec(), q * p, 0, Fact(id), bills.Select(b => (b, Share(b, id))).Where(s => s.Item2 != 0), done);
                var ordered = Pct(r["ordered_cost"].Dec(), q * p);
                var (level, label) = r["overrun_amount"].Dec() > 0 ? ("high", "Перерасход") : ordered >= 90 ? ("medium", "Близко к лимиту") : ("low", "В норме");
                return With(r, new JsonObject
                {
                    ["item_id"] = id, ["title"] = i["name"].Str(), ["subtitle"] = i["category_name"].Str() ?? "", ["unit"] = i["unit"].Str(),
                    ["group_name"] = i["group_name"].Str() ?? "", ["category_name"] = i["category_name"].Str() ?? "", ["planned_quantity"] = q,
                    ["planned_price"] = p, ["completed_quantity"] = i["completed_quantity"].Dec(), ["variance_basis_cost"] = r["committed_cost"].Dec(),
                    ["is_variance_finalized"] = done, ["is_out_of_estimate"] = false, ["ordered_execution_percent"] = ordered, ["risk_level"] = level, ["risk_label"] = label
                });
            }).ToList();
            var off = expenses.Where(x => !ids.Contains(x["item_id"].Str()) && (BillOf(x) is not { } b || Entries(b).Count == 0)).ToList();
            var offBills = bills.Where(b => Ordered(b) && Entries(b).Count == 0).ToList();
            var s = With(EstimateFigures(e, company), new JsonObject
            {
                ["items_count"] = items.Count, ["risky_items_count"] = rows.Count(r => r["risk_level"].Str() != "low"),
                ["off_estimate_items_count"] = off.Count + offBills.Count, ["off_estimate_ordered_cost"] = Sum(offBills), ["off_estimate_fact_cost"] = Sum(off)
            });
            return Results.Json(new JsonObject
                { ["estimate_id"] = e["id"].Str(), ["estimate_title"] = e["title"].Str(), ["summary"] = s, ["rows"] = new JsonArray(rows.ToArray()) });
        });

        Report("pnl/", (c, company) =>
        {
            // Loans, credits and investments are not revenue or cost; expenses awaiting approval have not happened yet.
            bool Counts(JsonObject x) => Filter(x, c) && !x["is_loan"].Bool() && !x["is_credit"].Bool() && !x["is_investment"].Bool() && Done(x);
            var inc = Of("incomes", company).Where(Counts).ToList();
            var exp = Of("expenses", company).Where(Counts).ToList();
            JsonArray Rows(List<JsonObject> xs, string field, string col) => new(xs.GroupBy(x => x[field].Str()).Select(g => (JsonNode)new JsonObject
            {
                ["article"] = g.Key, ["article_name"] = Display(store.Get(col, g.Key)) ?? "Без статьи", ["amount"] = Sum(g)
            }).ToArray());
            return Results.Json(new JsonObject
            {
                ["date_from"] = c.Request.Query["date_from"].FirstOrDefault(), ["date_to"] = c.Request.Query["date_to"].FirstOrDefault(),
                ["total_income"] = Sum(inc), ["total_expense"] = Sum(exp), ["profit"] = Sum(inc) - Sum(exp),
                ["income_rows"] = Rows(inc, "income_article", "income_articles"), ["expense_rows"] = Rows(exp, "expense_article", "expense_articles")
            });
        });

        // Salary is what the company paid as expenses of type "salary", per recipient.
        Report("owner-salary/", (c, company) =>
        {
            var paid = Of("expenses", company).Where(x => x["expense_type"].Str() == "salary" && Done(x)).ToList();
            return Results.Json(new JsonObject
            {
                ["total"] = Sum(paid),
                ["rows"] = new JsonArray(paid.GroupBy(x => x["counterparty"].Str()).Select(g => (JsonNode)new JsonObject
                {
                    ["counterparty"] = g.Key, ["counterparty_name"] = Display(store.Get("counterparties", g.Key)) ?? "Без получателя", ["amount"] = Sum(g)
                }).ToArray())
            });
        });
    }

    static IEnumerable<JsonObject> Live(JsonObject e) => (e["items"] as JsonArray ?? []).OfType<JsonObject>().Where(i => !i["is_deleted"].Bool());

    static JsonObject With(JsonObject o, JsonObject more)
    {
        foreach (var (k, v) in more) o[k] = v?.DeepClone();
        return o;
    }

    static JsonArray Entries(JsonObject bill) => bill["estimate_item_ids"] as JsonArray ?? [];

    static decimal Pct(decimal a, decimal b) => b == 0 ? 0 : Math.Round(a / b * 100, 2);

    /// <summary>Approved, deferred or (partly) paid bills are ordered; submitted ones wait for approval.</summary>
    static bool Ordered(JsonObject b) => b["status"].Str()?.ToLowerInvariant() is "approved" or "deferredpayment" or "paid" or "partiallypaid";

    /// <summary>The part of a bill that falls on one estimate item: its entry's amount, or an equal split of the bill.</summary>
    static decimal Share(JsonObject b, string? itemId)
    {
        var entries = Entries(b);
        var mine = entries.FirstOrDefault(x => (x is JsonObject o ? o["estimate_item_id"].Str() : x.Str()) == itemId);
        return mine == null ? 0 : mine is JsonObject o && o["amount"].Dec() > 0 ? o["amount"].Dec() : b["amount"].Dec() / entries.Count;
    }

    /// <summary>
    /// The owner figures from the planned sale and cost, the fact income and cost and the bills (with the amount of each that counts).
    /// Committed = paid + still owed on ordered bills; a completed estimate expects no further cost.
    /// </summary>
    static JsonObject Figures(decimal sale, decimal cost, decimal income, decimal fact, IEnumerable<(JsonObject Bill, decimal Amount)> bills, bool completed)
    {
        var list = bills.ToList();
        decimal ordered = list.Where(x => Ordered(x.Bill)).Sum(x => x.Amount);
        decimal pending = list.Where(x => x.Bill["status"].Str()?.ToLowerInvariant() == "submitted").Sum(x => x.Amount);
        decimal owed = list.Where(x => Ordered(x.Bill) && x.Bill["amount"].Dec() > 0)
            .Sum(x => Math.Max(0, x.Amount * (1 - x.Bill["paid_amount"].Dec() / x.Bill["amount"].Dec())));
        decimal committed = fact + owed, balance = cost - committed - pending, remaining = completed ? 0 : Math.Max(0, balance);
        decimal forecast = committed + pending + remaining;
        return Percents(new JsonObject
        {
            ["planned_sale"] = sale, ["planned_cost"] = cost, ["planned_profit"] = sale - cost, ["planned_markup_amount"] = sale - cost,
            ["fact_income"] = income, ["fact_cost"] = fact, ["ordered_cost"] = ordered, ["committed_cost"] = committed,
            ["outstanding_liabilities"] = owed, ["pending_approval_cost"] = pending, ["budget_balance"] = balance,
            ["ordered_variance_amount"] = ordered - cost, ["fact_variance_amount"] = fact - cost, ["savings_amount"] = Math.Max(0, cost - forecast),
            ["overrun_amount"] = Math.Max(0, forecast - cost), ["net_variance_amount"] = forecast - cost, ["forecast_cost"] = forecast,
            ["remaining_cost"] = remaining, ["cash_result"] = income - fact, ["profit"] = income - committed, ["forecast_profit"] = sale - forecast,
            ["cash_gap_amount"] = Math.Max(0, fact - income), ["unfunded_ordered_amount"] = Math.Max(0, ordered - income)
        });
    }

    static JsonObject Percents(JsonObject o)
    {
        decimal V(string k) => o[k].Dec();
        o["planned_margin_percent"] = Pct(V("planned_profit"), V("planned_sale"));
        o["ordered_variance_percent"] = Pct(V("ordered_variance_amount"), V("planned_cost"));
        o["fact_variance_percent"] = Pct(V("fact_variance_amount"), V("planned_cost"));
        o["income_execution_percent"] = Pct(V("fact_income"), V("planned_sale"));
        o["cost_execution_percent"] = Pct(V("fact_cost"), V("planned_cost"));
        o["forecast_margin_percent"] = Pct(V("forecast_profit"), V("planned_sale"));
        o["coverage_ratio_percent"] = Pct(V("fact_income"), V("committed_cost"));
        return o;
    }
}
