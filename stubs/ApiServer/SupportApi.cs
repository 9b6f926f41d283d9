namespace ApiServer;

public static class SupportApi
{
    // Notifications, support tickets, training.
    public static void Map(RouteGroupBuilder api, Store store) { }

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
