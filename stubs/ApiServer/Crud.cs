// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

/// <summary>Where a CRUD resource takes its company from: none, the {companyId} route value, or ?company_id= (or the body's company_id/company on create).</summary>
public enum CompanyScope { None, Path, Query }

/// <summary>Optional hooks of MapCrud. A hook that returns an IResult refuses the request with it.</summary>
public sealed class CrudHooks
{
    /// <summary>Shapes a document on output.</summary>
    public Func<JsonObject, HttpContext, JsonNode>? Out;
    /// <summary>Validates or fills a new document before it is stored.</summary>
    public Func<JsonObject, HttpContext, IResult?>? Create;
    /// <summary>(stored, incoming fields) before PATCH/PUT; may change the incoming fields.</summary>
    public Func<JsonObject, JsonObject, HttpContext, IResult?>? Update;
    /// <summary>Before DELETE.</summary>
    public Func<JsonObject, HttpContext, IResult?>? Delete;
    /// <summary>Extra list filter.</summary>
    public Func<JsonObject, HttpContext, bool>? Where;
    /// <summary>Query params matched (case-insensitively) against the same-named fields when present.</summary>
    public string[] Filters = [];
    /// <summary>Audit object label (default: name, title or id) and model name (default: the collection).</summary>
    public Func<JsonObject, string?>? Label;
    public string? Model;
}

public static class Crud
{
    /// <summary>
    /// Maps list (GET ""), create (POST ""), get/patch/put/delete ("{id}") of one collection under route, with company checks and an
    /// audit entry per write. Returns the group so actions ("{id}/mark_paid") can be added to it.
    /// </summary>
    public static RouteGroupBuilder MapCrud(this RouteGroupBuilder api, string route, Store store, string collection, string section,
        CompanyScope scope, CrudHooks? hooks = null)
    {
        var h = hooks ?? new CrudHooks();
        var g = api.MapGroup(route);

        string? Company(HttpContext c, JsonObject? body = null) => scope switch
        {
            CompanyScope.Path => c.Request.RouteValues["companyId"]?.ToString(),
            CompanyScope.Query => c.Request.Query["company_id"].FirstOrDefault() ?? body?["company_id"].Str() ?? body?["company"].Str(),
            _ => null
        };
        JsonNode Out(JsonObject d, HttpContext c) => h.Out?.Invoke(d, c) ?? d;
        void Audit(HttpContext c, string action, JsonObject? before, JsonObject? after)
        {
            var d = after ?? before!;
            store.Audit(c, d["company"].Str(), section, action, h.Model ?? collection, d["id"].Str(),
                h.Label?.Invoke(d) ?? d["name"].Str() ?? d["title"].Str() ?? d["id"].Str(), Store.Diff(before, after));
        }
        IResult? One(HttpContext c, string id, out JsonObject d)
        {
            d = store.Get(collection, id)!;
            var company = Company(c);
            if (d == null || company != null && d["company"].Str() != company) return Res.NotFound();
            return scope != CompanyScope.None && d["company"].Str() is { } owner ? c.RequireMember(owner) : null;
        }
        async Task<IResult> Write(HttpContext c, string id, bool replace)
        {
            if (One(c, id, out var d) is { } refused) return refused;
            var body = await Res.Body(c);
            body.Remove("id");
            if (scope != CompanyScope.None) body["company"] = d["company"]?.DeepClone();
            if (h.Update?.Invoke(d, body, c) is { } bad) return bad;
            var saved = (replace ? store.Replace(collection, id, body) : store.Update(collection, id, body))!;
            Audit(c, "update", d, saved);
            return Results.Json(Out(saved, c));
        }

        g.MapGet("", (HttpContext c) =>
        {
            var company = Company(c);
            if (company != null && c.RequireMember(company) is { } refused) return refused;
            var mine = scope != CompanyScope.None && company == null ? store.CompaniesOf(c.MeId()) : null;
            var q = c.Request.Query;
            var docs = store.Where(collection, d => (scope == CompanyScope.None || (company != null
                    ? d["company"].Str() == company : mine!.Contains(d["company"].Str() ?? "")))
                && h.Filters.All(f => !q.ContainsKey(f) || string.Equals(d[f].Str(), q[f].ToString(), StringComparison.OrdinalIgnoreCase)));
            return Res.List(c, docs.Where(d => h.Where?.Invoke(d, c) ?? true).Select(d => Out(d, c)));
        });
        g.MapPost("", async (HttpContext c) =>
        {
            var body = await Res.Body(c);
            body.Remove("id");
            if (scope != CompanyScope.None)
            {
                var company = Company(c, body);
                if (company == null) return Res.Bad("Не указана компания.");
                if (c.RequireMember(company) is { } refused) return refused;
                body["company"] = company;
            }
            if (h.Create?.Invoke(body, c) is { } bad) return bad;
            var d = store.Insert(collection, body);
            Audit(c, "create", null, d);
            return Results.Json(Out(d, c), statusCode: 201);
        });
        g.MapGet("{id}", (HttpContext c, string id) => One(c, id, out var d) ?? Results.Json(Out(d, c)));
        g.MapPatch("{id}", (HttpContext c, string id) => Write(c, id, false));
        g.MapPut("{id}", (HttpContext c, string id) => Write(c, id, true));
        g.MapDelete("{id}", (HttpContext c, string id) =>
        {
            if ((One(c, id, out var d) ?? h.Delete?.Invoke(d, c)) is { } refused) return refused;
            store.Delete(collection, id);
            Audit(c, "delete", d, null);
            return Results.NoContent();
        });
        return g;
    }
}
