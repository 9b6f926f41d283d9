// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class ClientsApi
{
    // Clients and construction sites.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections["clients"] = "Клиенты";
        store.Sections["construction_objects"] = "Объекты";
        string? Q(HttpContext c, string k) => c.Request.Query[k].FirstOrDefault();

        api.MapCrud("clients/", store, "clients", "clients", CompanyScope.Query, new CrudHooks
        {
            Model = "client",
            Label = Name,
            Out = (d, _) => { d["status"] = Status(store, d); return d; },
            Where = (d, c) => Q(c, "status") is not { Length: > 0 } s || Status(store, d) == s,
            Create = (d, _) =>
            {
                d.Remove("status");
                return Name(d) == "" ? Res.Bad("Укажите имя клиента.") : null;
            },
            Update = (_, f, _) => f["status"] is { } s && s.Str() is not ("active" or "archived") ? Res.Bad("Неизвестный статус клиента.") : null,
            Delete = (d, _) => store.Find("construction_objects", o => o["client"].Str() == d["id"].Str()) != null
                ? Res.Bad("У клиента есть объекты: сначала удалите их.") : null
        });

        api.MapCrud("construction-objects/", store, "construction_objects", "construction_objects", CompanyScope.Query, new CrudHooks
        {
            Model = "construction_object",
            Where = (d, c) => Q(c, "client_id") is not { Length: > 0 } id || d["client"].Str() == id,
            Create = (d, _) => Site(store, d, d),
            Update = (old, f, _) => Site(store, old, f),
            Delete = (d, _) => store.Find("estimates", e => e["construction_object"].Str() == d["id"].Str()) != null
                ? Res.Bad("На объекте есть сметы: сначала удалите их.") : null
        });
    }

    /// <summary>"Last First" of a client.</summary>
    public static string Name(JsonObject c) => $"{c["last_name"].Str()} {c["first_name"].Str()}".Trim();

    /// <summary>The status set for the client, else active while it has a site with no estimate or with an open one.</summary>
    public static string Status(Store store, JsonObject client)
    {
        if (client["status"].Str() is { } set) return set;
        var sites = store.Where("construction_objects", o => o["client"].Str() == client["id"].Str());
        return sites.Any(o =>
        {
            var est = store.Where("estimates", e => e["construction_object"].Str() == o["id"].Str());
            return est.Count == 0 || est.Any(e => e["status"].Str() is not ("completed" or "archived"));
        }) ? "active" : "archived";
    }

    /// <summary>A site needs a name and a client of its company.</summary>
    static IResult? Site(Store store, JsonObject stored, JsonObject fields)
    {
        if (string.IsNullOrWhiteSpace((fields.ContainsKey("name") ? fields["name"] : stored["name"]).Str())) return Res.Bad("Укажите название объекта.");
        var client = store.Get("clients", (fields["client"] ?? stored["client"]).Str());
        return client == null || client["company"].Str() != stored["company"].Str() ? Res.Bad("Клиент не найден.") : null;
    }
}
