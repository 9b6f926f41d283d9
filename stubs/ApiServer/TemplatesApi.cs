// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class TemplatesApi
{
    // Estimate template categories and templates, estimate from template.
    const string Cats = "estimate_template_categories", Col = "estimate_templates";
    static readonly string[] Markups = ["estimate_markup_percent", "unforeseen_expenses_percent", "unforeseen_expenses_amount", "discount_percent", "discount_amount"];
    static readonly string[] ItemFields = ["name", "unit", "quantity", "price", "markup_percent", "group_name", "category_name", "resource_type", "work_item"];

    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections[Col] = "Шаблоны смет";
        api.MapCrud("estimate-template-categories/", store, Cats, Col, CompanyScope.Query, new CrudHooks
        {
            Model = "estimate_template_category",
            Create = (d, _) => string.IsNullOrWhiteSpace(d["name"].Str()) ? Res.Bad("Укажите название категории.") : null,
            Delete = (d, _) =>
            {
                foreach (var t in store.Where(Col, t => t["category"].Str() == d["id"].Str()))
                    store.Update(Col, t["id"].Str()!, new JsonObject { ["category"] = null });
                return null;
            }
        });

        var g = api.MapCrud("estimate-templates/", store, Col, Col, CompanyScope.Query, new CrudHooks
        {
            Model = "estimate_template",
            Out = (d, _) => { d["category_name"] = store.Get(Cats, d["category"].Str())?["name"].Str(); return d; },
            Where = (d, c) => c.Request.Query["category_id"].FirstOrDefault() is not { Length: > 0 } id || d["category"].Str() == id,
            Create = (d, _) => Fill(store, d, d),
            Update = (old, f, _) => Fill(store, old, f)
        });

        g.MapPost("{id}/create_estimate/", async (HttpContext c, string id) =>
        {
            var company = c.Request.Query["company_id"].FirstOrDefault();
            var t = store.Get(Col, id);
            if (company == null || t == null || t["company"].Str() != company) return Res.NotFound();
            var b = await Res.Body(c);
            var site = store.Get("construction_objects", b["construction_object"].Str());
            if (site == null || site["company"].Str() != company) return Res.Bad("Объект не найден.");
            var body = new JsonObject
            {
                ["title"] = string.IsNullOrWhiteSpace(b["title"].Str()) ? t["title"]?.DeepClone() : b["title"]!.DeepClone(),
                ["construction_object"] = site["id"].Str(),
                ["items"] = new JsonArray((t["items"] as JsonArray ?? []).Select(i => (JsonNode?)Pick(i!.AsObject(), ItemFields)).ToArray())
            };
            foreach (var (k, v) in Pick(t, Markups)) body[k] = v?.DeepClone();
            return Results.Json(EstimatesApi.Create(store, c, company, body), statusCode: 201);
        });
    }

    static JsonObject Pick(JsonObject o, string[] keys) => new(keys.Where(o.ContainsKey).Select(k => KeyValuePair.Create(k, o[k]?.DeepClone())));

    /// <summary>Checks title and category; keeps the items' fields with ids and costs, and the totals as the client computes them.</summary>
    static IResult? Fill(Store store, JsonObject stored, JsonObject f)
    {
        if (string.IsNullOrWhiteSpace((f.ContainsKey("title") ? f["title"] : stored["title"]).Str())) return Res.Bad("Укажите название шаблона.");
        var cat = f["category"].Str();
        if (cat != null && store.Get(Cats, cat)?["company"].Str() != stored["company"].Str()) return Res.Bad("Категория не найдена.");
        if (f["items"] is not JsonArray src) return null;
        var items = new JsonArray();
        foreach (var n in src.OfType<JsonObject>().Where(i => !i["is_deleted"].Bool()))
        {
            var i = Pick(n, ItemFields);
            decimal q = i["quantity"].Dec(), p = i["price"].Dec(), m = i["markup_percent"].Dec();
            i["id"] = n["id"].Str() is { } iid && iid != Guid.Empty.ToString() ? iid : Guid.NewGuid().ToString();
            i["cost"] = q * p;
            i["total_cost"] = q * p * (1 + m / 100m);
            items.Add(i);
        }
        f["items"] = items;
        f["items_count"] = items.Count;
        f["base_cost"] = items.Sum(i => i!["cost"].Dec());
        f["cost_without_estimate_markup"] = items.Sum(i => i!["total_cost"].Dec());
        f["total_cost"] = f["cost_without_estimate_markup"].Dec() * (1 + (f.ContainsKey("estimate_markup_percent") ? f : stored)["estimate_markup_percent"].Dec() / 100m);
        return null;
    }
}
