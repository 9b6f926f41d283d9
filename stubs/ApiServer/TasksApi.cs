// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class TasksApi
{
    // Tasks, task choices, notifications.
    const string C = "tasks";

    static readonly (string Param, string Field)[] Filters = [("task_type", "task_type"), ("client_id", "client"),
        ("construction_object_id", "construction_object"), ("status", "status_value"), ("priority", "priority_value"),
        ("section", "section_value"), ("performer_id", "performer"), ("creator_id", "creator_id")];

    public static void Map(RouteGroupBuilder api, Store store)
    {
        store.Sections["tasks"] = "Задачи";
        api.MapCrud("companies/{companyId}/task-choices/", store, "task_choices", "tasks", CompanyScope.Path, new CrudHooks
        {
            Model = "task_choice",
            Create = (d, _) => d["choice_type"].Str() is "status" or "priority" or "section" && !string.IsNullOrWhiteSpace(d["value"].Str())
                ? null : Res.Bad("Укажите тип (status, priority или section) и значение.")
        });

        JsonObject? Mine(HttpContext c, string id) => store.Get(C, id) is { } t && t["company"].Str() == c.Request.Query["company_id"] ? t : null;
        JsonObject Clean(JsonObject b)
        {
            foreach (var k in new[] { "id", "number", "company", "creator_id" }) b.Remove(k);
            return b;
        }

        api.MapGet("tasks/", (HttpContext c) =>
        {
            var q = c.Request.Query;
            string? s = q["search"], o = q["ordering"];
            var list = store.Where(C, t => t["company"].Str() == q["company_id"]
                && Filters.All(f => !q.ContainsKey(f.Param) || string.Equals(t[f.Field].Str(), q[f.Param], StringComparison.OrdinalIgnoreCase))
                && (s == null || $"{t["number"]} {t["title"]} {t["description"]}".Contains(s, StringComparison.OrdinalIgnoreCase)));
            if (!string.IsNullOrEmpty(o))
            {
                var k = o.TrimStart('-');
                if (k is "status" or "priority" or "section") k += "_value";
                list = (o[0] == '-' ? list.OrderByDescending(t => t[k].Dec()).ThenByDescending(t => t[k].Str(), StringComparer.Ordinal)
                    : list.OrderBy(t => t[k].Dec()).ThenBy(t => t[k].Str(), StringComparer.Ordinal)).ToList();
            }
            return Res.List(c, list.Select(t => Out(store, t)));
        });
        api.MapPost("tasks/", async (HttpContext c) =>
        {
            var b = Clean(await Res.Body(c));
            string? co = c.Request.Query["company_id"];
            if (co == null) return Res.Bad("Не указана компания.");
            if (string.IsNullOrWhiteSpace(b["title"].Str())) return Res.Bad("Укажите название задачи.");
            b["company"] = co;
            b["creator_id"] = c.MeId();
            b["number"] = store.Where(C, t => t["company"].Str() == co).Select(t => (int)t["number"].Dec()).DefaultIfEmpty().Max() + 1;
            var t = Out(store, store.Insert(C, b));
            Assigned(store, c, t, null);
            store.Audit(c, co, "tasks", "create", "task", t["id"].Str(), t["title"].Str());
            return Results.Json(t, statusCode: 201);
        });
        api.MapPatch("tasks/{id}/", async (HttpContext c, string id) =>
        {
            if (Mine(c, id) is not { } old) return Res.NotFound();
            var b = Clean(await Res.Body(c));
            if (b.ContainsKey("title") && string.IsNullOrWhiteSpace(b["title"].Str())) return Res.Bad("Укажите название задачи.");
            var saved = store.Update(C, id, b)!;
            store.Audit(c, old["company"].Str(), "tasks", "update", "task", id, saved["title"].Str(), Store.Diff(old, saved));
            var t = Out(store, saved);
            Assigned(store, c, t, old["performer"].Str());
            return Results.Json(t);
        });
        api.MapDelete("tasks/{id}/", (HttpContext c, string id) =>
        {
            if (Mine(c, id) is not { } t) return Res.NotFound();
            store.Delete(C, id);
            foreach (var f in store.Where("files", f => f["task"].Str() == id)) store.Delete("files", f["id"].Str()!);
            store.Audit(c, t["company"].Str(), "tasks", "delete", "task", id, t["title"].Str());
            return Results.NoContent();
        });
        api.MapPost("tasks/{id}/files/", async (HttpContext c, string id) =>
        {
            if (Mine(c, id) is not { } t) return Res.NotFound();
            var co = t["company"].Str()!;
            var (_, f) = await CatalogApi.Upload(c, store, co, "tasks");
            if (f == null) return Res.Bad("Приложите файл.");
            store.Update("files", f["id"].Str()!, new JsonObject { ["task"] = id });
            store.Audit(c, co, "tasks", "update", "task", id, t["title"].Str(), new JsonObject { ["files"] = new JsonObject { ["new"] = f["name"].Str() } });
            return Results.Json(new JsonObject
            {
                ["id"] = f["id"].Str(), ["file_name"] = f["name"].Str(),
                ["download_url"] = $"/api/v1/tasks/{id}/files/{f["id"].Str()}/download/?company_id={co}"
            }, statusCode: 201);
        });
        api.MapGet("tasks/{id}/files/{fileId}/download/", (HttpContext c, string id, string fileId) =>
            Mine(c, id) != null && store.Get("files", fileId)?["task"].Str() == id ? CatalogApi.Download(store, fileId) : Res.NotFound());
    }

    static string? UserName(Store store, string? id)
        => store.Get("users", id) is { } u ? $"{u["first_name"].Str()} {u["last_name"].Str()}".Trim() : null;

    /// <summary>The task with the names (and colours) of its choices, client, site, performer and reporter.</summary>
    static JsonObject Out(Store store, JsonObject t)
    {
        foreach (var k in new[] { "status", "priority", "section" })
        {
            var v = t[k + "_value"].Str();
            var ch = store.Find("task_choices", x => x["company"].Str() == t["company"].Str() && x["choice_type"].Str() == k && x["value"].Str() == v);
            t[k + "_name"] = ch?["name"].Str() ?? v;
            t[k + "_color"] = ch?["color"].Str();
        }
        var client = store.Get("clients", t["client"].Str());
        t["client_name"] = client == null ? null : $"{client["last_name"].Str()} {client["first_name"].Str()}".Trim();
        t["object_name"] = store.Get("construction_objects", t["construction_object"].Str())?["name"].Str();
        t["performer_name"] = UserName(store, t["performer"].Str());
        t["reporter_name"] = UserName(store, t["creator_id"].Str());
        return t;
    }

    /// <summary>Notifies the performer when the task is given to a new one.</summary>
    static void Assigned(Store store, HttpContext c, JsonObject t, string? before)
    {
        if (t["performer"].Str() is not { } p || p == before) return;
        SupportApi.Notify(store, p, "task_assigned", "Новая задача", $"Вам назначена задача №{t["number"]}: {t["title"]}", new JsonObject
        {
            ["company"] = t["company"].Str(), ["object_type"] = "task", ["object_id"] = t["id"].Str(), ["sender_name"] = UserName(store, c.MeId()),
            ["client_name"] = t["client_name"].Str(), ["object_name"] = t["object_name"].Str()
        });
    }
}
