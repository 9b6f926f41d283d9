// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http.Features;

namespace ApiServer;

public static class CatalogApi
{
    // Price database, units, resource types, document templates.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections["database"] = "База расценок";
        store.Sections["documents"] = "Шаблоны документов";
        CrudHooks Named(string model, string? source = null) => new()
        {
            Model = model,
            Create = (d, _) =>
            {
                if (string.IsNullOrWhiteSpace(d["name"].Str())) return Res.Bad("Укажите название.");
                if (source != null) d["source"] = source;
                return null;
            },
            Filters = ["source"]
        };
        api.MapCrud("companies/{companyId}/database-groups/", store, "database_groups", "database", CompanyScope.Path, Named("database_group"));
        api.MapCrud("companies/{companyId}/database-items/", store, "database_items", "database", CompanyScope.Path, Named("database_item"));
        api.MapCrud("companies/{companyId}/resource-types/", store, "resource_types", "database", CompanyScope.Path, Named("resource_type"));
        api.MapCrud("companies/{companyId}/document-template-categories/", store, "document_template_categories", "documents",
            CompanyScope.Path, Named("document_template_category", "company"));

        api.MapGet("units-of-measure/", (HttpContext c) => Res.List(c, store.Where("units_of_measure")));
        api.MapGet("resource-types/", (HttpContext c) =>
        {
            string? co = c.Request.Query["company_id"];
            return Res.List(c, store.Where("resource_types", r => r["company"] == null || r["company"].Str() == co));
        });

        const string U = "companies/{companyId}/units/";
        JsonObject? Unit(string co, string name) => store.Find("company_units", u => u["company"].Str() == co && u["name"].Str() == name);
        api.MapGet(U, (HttpContext c, string companyId) =>
            Res.List(c, store.Where("company_units", u => u["company"].Str() == companyId).Select(u => (JsonNode?)u["name"].Str())));
        api.MapPost(U, async (HttpContext c, string companyId) =>
        {
            var name = (await Res.Body(c))["name"].Str()?.Trim();
            if (string.IsNullOrEmpty(name)) return Res.Bad("Укажите единицу измерения.");
            if (Unit(companyId, name) == null)
            {
                var u = store.Insert("company_units", new JsonObject { ["company"] = companyId, ["name"] = name });
                store.Audit(c, companyId, "database", "create", "company_unit", u["id"].Str(), name);
            }
            return Results.Json(name, statusCode: 201);
        });
        api.MapDelete(U + "{name}/", (HttpContext c, string companyId) =>
        {
            // Routing leaves %2F escaped, so the name is decoded once from the raw path's last segment.
            var raw = c.Features.Get<IHttpRequestFeature>()!.RawTarget.Split('?')[0].TrimEnd('/');
            var name = Uri.UnescapeDataString(raw[(raw.LastIndexOf('/') + 1)..]);
            if (Unit(companyId, name) is not { } u) return Res.NotFound();
            store.Delete("company_units", u["id"].Str()!);
            store.Audit(c, companyId, "database", "delete", "company_unit", u["id"].Str(), name);
            return Results.NoContent();
        });

        const string T = "companies/{companyId}/document-templates/";
        JsonObject? Tpl(string co, string id) => store.Get("document_templates", id) is { } t && t["company"].Str() == co ? t : null;
        JsonObject Out(JsonObject t)
        {
            t["category_name"] = store.Get("document_template_categories", t["category"].Str())?["name"].Str();
            t["download_url"] = $"/api/v1/companies/{t["company"].Str()}/document-templates/{t["id"].Str()}/download/";
            return t;
        }
        api.MapGet(T, (HttpContext c, string companyId) =>
        {
            string? cat = c.Request.Query["category_id"], src = c.Request.Query["source"], s = c.Request.Query["search"];
            return Res.List(c, store.Where("document_templates", t => t["company"].Str() == companyId
                    && (cat == null || t["category"].Str() == cat) && (src == null || t["source"].Str() == src)
                    && (s == null || $"{t["name"]} {t["description"]} {t["file_name"]}".Contains(s, StringComparison.OrdinalIgnoreCase)))
                .Select(Out));
        });
        api.MapPost(T, async (HttpContext c, string companyId) =>
        {
            var (form, file) = await Upload(c, store, companyId, "documents");
            string? name = form["name"];
            if (file == null || string.IsNullOrWhiteSpace(name)) return Res.Bad("Укажите название и файл шаблона.");
            var text = Encoding.UTF8.GetString(store.FileBytes(file["id"].Str()!)!);
            var vars = Regex.Matches(text, @"\{\{?\s*([\w.]+)\s*\}\}?").Select(m => m.Groups[1].Value).Distinct();
            var t = store.Insert("document_templates", new JsonObject
            {
                ["company"] = companyId, ["category"] = (string?)form["category"], ["name"] = name, ["description"] = (string?)form["description"],
                ["source_template"] = (string?)form["source_template"], ["file"] = file["id"].Str(), ["file_name"] = file["name"].Str(),
                ["variables"] = new JsonArray(vars.Select(v => (JsonNode?)v).ToArray()), ["source"] = "company", ["is_global"] = false, ["is_readonly"] = false
            });
            store.Audit(c, companyId, "documents", "create", "document_template", t["id"].Str(), name);
            return Results.Json(Out(t), statusCode: 201);
        });
        api.MapDelete(T + "{id}/", (HttpContext c, string companyId, string id) =>
        {
            if (Tpl(companyId, id) is not { } t) return Res.NotFound();
            store.Delete("document_templates", id);
            store.Delete("files", t["file"].Str()!);
            store.Audit(c, companyId, "documents", "delete", "document_template", id, t["name"].Str());
            return Results.NoContent();
        });
        api.MapGet(T + "{id}/download/", (string companyId, string id) => Download(store, Tpl(companyId, id)?["file"].Str()));
    }

    /// <summary>Saves the form's "file" in the company's storage; File is null if none was sent.</summary>
    public static async Task<(IFormCollection Form, JsonObject? File)> Upload(HttpContext c, Store store, string companyId, string module)
    {
        var form = await c.Request.ReadFormAsync();
        if (form.Files["file"] is not { } f) return (form, null);
        using var ms = new MemoryStream();
        await f.CopyToAsync(ms);
        return (form, store.SaveFile(companyId, f.FileName, ms.ToArray(), module));
    }

    /// <summary>The stored bytes of a file, or 404.</summary>
    public static IResult Download(Store store, string? fileId)
        => store.Get("files", fileId) is { } f && store.FileBytes(fileId!) is { } b ? Results.File(b, "application/octet-stream", f["name"].Str()) : Res.NotFound();
}
