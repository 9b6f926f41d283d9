// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
namespace ApiServer;

public static class SupportApi
{
    public static readonly Dictionary<string, string> Statuses = new()
        { ["open"] = "Новый", ["in_progress"] = "В работе", ["waiting_user"] = "Ждет ответа", ["resolved"] = "Решен", ["closed"] = "Закрыт" };

    // Notifications, support tickets, training.
    public static void Map(RouteGroupBuilder api, Store store)
    {
        List<JsonObject> Mine(HttpContext c) => store.Where("notifications", n => n["user"].Str() == c.MeId());
        int Read(IEnumerable<JsonObject> list) => list.Count(n => store.Update("notifications", n["id"].Str()!, new JsonObject { ["is_read"] = true }) != null);
        api.MapGet("notifications/", (HttpContext c) => Res.List(c, Mine(c).OrderByDescending(n => n["created_at"].Str())));
        api.MapGet("notifications/unread-count/", (HttpContext c) => Results.Json(new JsonObject { ["count"] = Mine(c).Count(n => !n["is_read"].Bool()) }));
        api.MapPost("notifications/{id}/read/", (HttpContext c, string id) =>
            Read(Mine(c).Where(n => n["id"].Str() == id)) > 0 ? Results.NoContent() : Res.NotFound());
        api.MapPost("notifications/read-all/", (HttpContext c) => Results.Json(new JsonObject { ["count"] = Read(Mine(c).Where(n => !n["is_read"].Bool())) }));

        JsonObject? Pref(string user, string? code) => store.Find("notification_prefs", p => p["user"].Str() == user && p["event_code"].Str() == code);
        JsonObject PrefOut(string user, JsonObject e) => new()
            { ["event_code"] = e["event_code"].Str(), ["title"] = e["title"].Str(), ["is_enabled"] = Pref(user, e["event_code"].Str())?["is_enabled"].Bool() ?? true };
        api.MapGet("notifications/preferences/", (HttpContext c) => Res.List(c, store.Where("notification_events").Select(e => PrefOut(c.MeId(), e))));
        api.MapPatch("notifications/preferences/", async (HttpContext c) =>
        {
            var b = await Res.Body(c);
            var code = b["event_code"].Str();
            if (store.Find("notification_events", e => e["event_code"].Str() == code) is not { } e) return Res.Bad("Неизвестный тип уведомления.");
            var f = new JsonObject { ["user"] = c.MeId(), ["event_code"] = code, ["is_enabled"] = b["is_enabled"].Bool() };
            if (Pref(c.MeId(), code) is { } p) store.Update("notification_prefs", p["id"].Str()!, f);
            else store.Insert("notification_prefs", f);
            return Results.Json(PrefOut(c.MeId(), e));
        });

        JsonObject? Ticket(HttpContext c, string id) => store.Get("support_tickets", id) is { } t
            && t["company"].Str() == c.Request.Query["company_id"].ToString() && t["user"].Str() == c.MeId() ? t : null;
        IResult Set(HttpContext c, string id, JsonObject fields) =>
            Ticket(c, id) == null ? Res.NotFound() : Results.Json(TicketOut(store, store.Update("support_tickets", id, fields)!, true));

        api.MapGet("support/tickets/", (HttpContext c) => Res.List(c, store.Where("support_tickets",
                t => t["company"].Str() == c.Request.Query["company_id"].ToString() && t["user"].Str() == c.MeId())
            .OrderByDescending(t => t["created_at"].Str()).Select(t => TicketOut(store, t, false))));
        api.MapGet("support/tickets/{id}/", (HttpContext c, string id) => Ticket(c, id) is { } t ? Results.Json(TicketOut(store, t, true)) : Res.NotFound());
        api.MapPost("support/tickets/", async (HttpContext c) =>
        {
            var form = await c.Request.ReadFormAsync();
            var text = form["text"].ToString().Trim();
            if (text.Length == 0) return Res.Bad("Введите текст обращения.");
            var subject = form["subject"].ToString().Trim();
            var t = store.Insert("support_tickets", new JsonObject
            {
                ["company"] = c.Request.Query["company_id"].ToString(), ["user"] = c.MeId(),
                ["ticket_number"] = $"T-{store.Where("support_tickets").Count + 1:D5}", ["subject"] = subject.Length > 0 ? subject : text[..Math.Min(text.Length, 60)],
                ["status"] = "open", ["channel"] = "app", ["first_response_at"] = null, ["resolved_at"] = null, ["closed_at"] = null, ["user_read_at"] = Store.Now()
            });
            await AddMessage(store, c, t, "user");
            return Results.Json(TicketOut(store, t, true), statusCode: 201);
        });
        api.MapPost("support/tickets/{id}/reply/", async (HttpContext c, string id) =>
        {
            if (Ticket(c, id) is not { } t) return Res.NotFound();
            if (t["status"].Str() == "closed") return Res.Bad("Обращение закрыто. Откройте его снова, чтобы написать.");
            if (await AddMessage(store, c, t, "user") is not { } m) return Res.Bad("Введите текст сообщения.");
            store.Update("support_tickets", id, new JsonObject { ["status"] = t["status"].Str() == "waiting_user" ? "in_progress" : t["status"].Str() });
            return Results.Json(m, statusCode: 201);
        });
        api.MapPost("support/tickets/{id}/mark_read/", (HttpContext c, string id) => Set(c, id, new JsonObject { ["user_read_at"] = Store.Now() }));
        api.MapPost("support/tickets/{id}/close/", (HttpContext c, string id) => Set(c, id, new JsonObject { ["status"] = "closed", ["closed_at"] = Store.Now() }));
        api.MapPost("support/tickets/{id}/reopen/", (HttpContext c, string id) => Set(c, id, new JsonObject { ["status"] = "open", ["closed_at"] = null }));
        api.MapGet("support/attachments/{id}/download/", (HttpContext c, string id) =>
            store.Get("files", id) is not { } f || f["module"].Str() != "support" ? Res.NotFound()
                : (c.Me()["is_staff"].Bool() ? null : c.RequireMember(f["company"].Str())) ?? Results.File(store.FileBytes(id)!, "application/octet-stream", f["name"].Str()));

        api.MapGet("training/categories/", (HttpContext c) => Res.List(c, store.Where("training_categories")));
    }

    /// <summary>A ticket as its author sees it; with details, its messages too.</summary>
    public static JsonObject TicketOut(Store store, JsonObject t, bool details)
    {
        var msgs = Messages(store, t["id"].Str(), false);
        var last = msgs.LastOrDefault();
        t["status_display"] = Statuses.GetValueOrDefault(t["status"].Str() ?? "", t["status"].Str() ?? "");
        t["last_message_at"] = last?["created_at"]?.DeepClone();
        t["last_message_preview"] = last?["text"].Str() is { } s && s.Length > 100 ? s[..100] : last?["text"].Str();
        t["has_unread_messages"] = msgs.Any(m => m["sender_type"].Str() == "support" && string.CompareOrdinal(m["created_at"].Str(), t["user_read_at"].Str() ?? "") > 0);
        if (details) t["messages"] = new JsonArray(msgs.Select(m => (JsonNode?)MessageOut(store, m)).ToArray());
        return t;
    }

    public static List<JsonObject> Messages(Store store, string? ticketId, bool withInternal)
        => store.Where("support_messages", m => m["ticket"].Str() == ticketId && (withInternal || !m["is_internal"].Bool())).OrderBy(m => m["created_at"].Str()).ToList();

    /// <summary>A message with its attachments (file id list → attachment objects).</summary>
    public static JsonObject MessageOut(Store store, JsonObject m)
    {
        m["attachments"] = new JsonArray(m["files"]!.AsArray().Select(id => store.Get("files", id.Str())).OfType<JsonObject>().Select(f => (JsonNode?)new JsonObject
        {
            ["id"] = f["id"].Str(), ["original_name"] = f["name"].Str(), ["file_type"] = Path.GetExtension(f["name"].Str())?.TrimStart('.').ToLowerInvariant(),
            ["file_size"] = f["size"]?.DeepClone(), ["created_at"] = f["created_at"]?.DeepClone(), ["download_url"] = $"/api/v1/support/attachments/{f["id"].Str()}/download/"
        }).ToArray());
        m.Remove("files");
        return m;
    }

    /// <summary>Adds a message (form fields "text" and "files") to the ticket; null when the text is blank.</summary>
    public static async Task<JsonObject?> AddMessage(Store store, HttpContext c, JsonObject t, string senderType)
    {
        var form = await c.Request.ReadFormAsync();
        var text = form["text"].ToString().Trim();
        if (text.Length == 0) return null;
        var files = new JsonArray();
        foreach (var file in form.Files.GetFiles("files"))
        {
            using var ms = new MemoryStream();
            await file.CopyToAsync(ms);
            files.Add(store.SaveFile(t["company"].Str()!, file.FileName, ms.ToArray(), "support")["id"].Str());
        }
        var me = c.Me();
        return MessageOut(store, store.Insert("support_messages", new JsonObject
        {
            ["ticket"] = t["id"].Str(), ["sender_type"] = senderType, ["author"] = me["id"].Str(),
            ["author_display_name"] = $"{me["first_name"].Str()} {me["last_name"].Str()}".Trim(), ["text"] = text, ["is_internal"] = false, ["files"] = files
        }));
    }

    /// <summary>Raises a notification for a user, unless the user switched that event code off.</summary>
    public static void Notify(Store store, string userId, string eventCode, string title, string body, JsonObject? extra = null)
    {
        if (store.Find("notification_prefs", p => p["user"].Str() == userId && p["event_code"].Str() == eventCode) is { } pref
            && !pref["is_enabled"].Bool())
            return;
        var n = extra ?? new JsonObject();
        n["user"] = userId;
        n["event_code"] = eventCode;
        n["title"] = title;
        n["body"] = body;
        n["is_read"] = false;
        store.Insert("notifications", n);
    }
}
