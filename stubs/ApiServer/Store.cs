// Part of the stand-in of the service's REST API (see Program.cs); state lives in memory.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;

namespace ApiServer;

/// <summary>
/// In-memory JSON documents (collection → id → JsonObject) plus tokens, last-request times, the code outbox and file bytes,
/// under one lock.
/// Documents handed out are copies: change them through Update/Replace.
/// </summary>
public sealed class Store
{
    readonly object _lock = new();
    readonly Dictionary<string, OrderedDictionary<string, JsonObject>> _cols = new();
    readonly Dictionary<string, string> _tokens = new(), _devices = new();
    readonly List<(string Email, string Purpose, string Code)> _outbox = new();
    readonly Dictionary<string, byte[]> _bytes = new();
    readonly Dictionary<string, DateTime> _seen = new();

    /// <summary>Audit section code → display name; areas add theirs.</summary>
    public Dictionary<string, string> Sections { get; } = new();

    public static readonly Dictionary<string, string> Actions = new() { ["create"] = "Создание", ["update"] = "Изменение", ["delete"] = "Удаление" };

    /// <summary>Runs after a test marks a payment paid; the billing area sets it.</summary>
    public Action<JsonObject>? PaymentPaid { get; set; }

    public Store()
    {
        using var s = typeof(Store).Assembly.GetManifestResourceStream("seed.json")!;
        foreach (var (name, docs) in JsonNode.Parse(s)!.AsObject())
            foreach (var d in docs!.AsArray())
                Insert(name, d!.AsObject());
    }

    public static string Now() => DateTime.UtcNow.ToString("o");

    OrderedDictionary<string, JsonObject> Col(string name) => _cols.TryGetValue(name, out var c) ? c : _cols[name] = new();

    static JsonObject Copy(JsonObject d) => (JsonObject)d.DeepClone();

    /// <summary>Stores a copy; assigns "id" (Guid) if absent and "created_at"/"updated_at".</summary>
    public JsonObject Insert(string collection, JsonObject doc)
    {
        var d = Copy(doc);
        d["id"] = d["id"].Str() ?? Guid.NewGuid().ToString();
        d["created_at"] ??= Now();
        d["updated_at"] ??= d["created_at"]!.DeepClone();
        lock (_lock) Col(collection)[d["id"].Str()!] = d;
        return Copy(d);
    }

    public JsonObject? Get(string collection, string? id) { lock (_lock) return id != null && Col(collection).TryGetValue(id, out var d) ? Copy(d) : null; }

    public List<JsonObject> Where(string collection, Func<JsonObject, bool>? match = null)
        { lock (_lock) return Col(collection).Values.Where(d => match?.Invoke(d) ?? true).Select(Copy).ToList(); }

    public JsonObject? Find(string collection, Func<JsonObject, bool> match) => Where(collection, match).FirstOrDefault();

    /// <summary>Merges the given fields (explicit nulls too) into the stored document.</summary>
    public JsonObject? Update(string collection, string id, JsonObject fields)
    {
        lock (_lock)
        {
            if (!Col(collection).TryGetValue(id, out var d)) return null;
            foreach (var (k, v) in fields)
                if (k is not ("id" or "created_at")) d[k] = v?.DeepClone();
            d["updated_at"] = Now();
            return Copy(d);
        }
    }

    /// <summary>Replaces the document, keeping its id and created_at.</summary>
    public JsonObject? Replace(string collection, string id, JsonObject doc)
    {
        lock (_lock)
        {
            if (!Col(collection).TryGetValue(id, out var old)) return null;
            var d = Copy(doc);
            d["id"] = id;
            d["created_at"] = old["created_at"]?.DeepClone();
            d["updated_at"] = Now();
            Col(collection)[id] = d;
            return Copy(d);
        }
    }

    /// <summary>Removes the document and returns it (null if absent).</summary>
    public JsonObject? Delete(string collection, string id) { lock (_lock) return Col(collection).Remove(id, out var d) ? d : null; }

    // Users, tokens, memberships

    /// <summary>User by login or e-mail (case-insensitive).</summary>
    public JsonObject? FindUser(string? login) => login == null ? null
        : Find("users", u => Same(u["login"].Str(), login) || Same(u["email"].Str(), login));

    public static bool CheckPassword(JsonObject user, string? password) => password != null && user["password"].Str() == password;

    /// <summary>The user without its password, for output.</summary>
    public static JsonObject Public(JsonObject user)
    {
        var u = Copy(user);
        u.Remove("password");
        return u;
    }

    public string IssueToken(string userId)
    {
        var t = Random();
        lock (_lock) _tokens[t] = userId;
        return t;
    }

    public JsonObject? UserByToken(string token)
    {
        string? id;
        lock (_lock) _tokens.TryGetValue(token, out id);
        return Get("users", id);
    }

    /// <summary>Notes that the user made a request (or signed in) now.</summary>
    public void Seen(string userId) { lock (_lock) _seen[userId] = DateTime.UtcNow; }

    /// <summary>When the user last made a request, or null if never since the start.</summary>
    public DateTime? LastSeen(string? userId) { lock (_lock) return userId != null && _seen.TryGetValue(userId, out var d) ? d : null; }

    public string IssueDeviceToken(string userId, string deviceId)
    {
        var t = Random();
        lock (_lock) _devices[deviceId + "|" + t] = userId;
        return t;
    }

    /// <summary>The user a device token was issued to for this device, or null.</summary>
    public JsonObject? DeviceUser(string deviceId, string token)
    {
        string? id;
        lock (_lock) _devices.TryGetValue(deviceId + "|" + token, out id);
        return Get("users", id);
    }

    /// <summary>Membership document {company, user, role, is_admin}, or null.</summary>
    public JsonObject? Member(string companyId, string userId)
        => Find("members", m => m["company"].Str() == companyId && m["user"].Str() == userId);

    public HashSet<string> CompaniesOf(string userId)
        => Where("members", m => m["user"].Str() == userId).Select(m => m["company"].Str()!).ToHashSet();

    // Outbox

    /// <summary>"Sends" a 6-digit code by printing it and keeping it in the outbox.</summary>
    public string SendCode(string email, string purpose)
    {
        var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("D6");
        lock (_lock) _outbox.Add((email, purpose, code));
        Console.WriteLine($"[outbox] {purpose} code for {email}: {code}");
        return code;
    }

    /// <summary>Consumes a matching code; false if none was sent.</summary>
    public bool TakeCode(string email, string purpose, string? code)
    {
        lock (_lock)
        {
            var i = _outbox.FindLastIndex(m => Same(m.Email, email) && m.Purpose == purpose && m.Code == code);
            if (i >= 0) _outbox.RemoveAt(i);
            return i >= 0;
        }
    }

    /// <summary>The last code sent to the address (for tests).</summary>
    public string? LastCode(string email, string? purpose = null)
    {
        lock (_lock) return _outbox.LastOrDefault(m => Same(m.Email, email) && (purpose == null || m.Purpose == purpose)).Code;
    }

    // Billing, files, audit

    /// <summary>Marks a payment paid; only tests call this.</summary>
    public bool MarkPaymentPaid(string paymentId)
    {
        var p = Update("payments", paymentId, new JsonObject { ["status"] = "paid", ["paid_at"] = Now() });
        if (p != null) PaymentPaid?.Invoke(p);
        return p != null;
    }

    public JsonObject SaveFile(string companyId, string name, byte[] bytes, string? module = null)
    {
        var f = Insert("files", new JsonObject { ["name"] = name, ["size"] = bytes.LongLength, ["company"] = companyId, ["module"] = module });
        lock (_lock) _bytes[f["id"].Str()!] = bytes;
        return f;
    }

    public byte[]? FileBytes(string id) { lock (_lock) return _bytes.GetValueOrDefault(id); }

    public long StorageUsed(string companyId) => Where("files", f => f["company"].Str() == companyId).Sum(f => (long)f["size"].Dec());

    /// <summary>Writes an audit entry (fields as the client's AuditLogEntry reads them); the user comes from the request.</summary>
    public JsonObject Audit(HttpContext? ctx, string? companyId, string section, string action, string modelName,
        string? objectId, string? objectLabel, JsonObject? changes = null)
    {
        var u = ctx?.Items["user"] as JsonObject;
        return Insert("audit", new JsonObject
        {
            ["company"] = companyId, ["user"] = u?["id"].Str(),
            ["user_name"] = $"{u?["first_name"].Str()} {u?["last_name"].Str()}".Trim(), ["user_login"] = u?["login"].Str() ?? "",
            ["action"] = action, ["action_display"] = Actions.GetValueOrDefault(action, action),
            ["section"] = section, ["section_display"] = Sections.GetValueOrDefault(section, section),
            ["model_name"] = modelName, ["object_id"] = objectId ?? "", ["object_label"] = objectLabel ?? "",
            ["changes"] = changes ?? new JsonObject(),
            ["ip_address"] = ctx?.Connection.RemoteIpAddress?.ToString(), ["user_agent"] = ctx?.Request.Headers.UserAgent.ToString() ?? ""
        });
    }

    /// <summary>{field: {old, new}} for the fields that differ (id and timestamps left out).</summary>
    public static JsonObject Diff(JsonObject? before, JsonObject? after)
    {
        var changes = new JsonObject();
        foreach (var k in (before?.Select(p => p.Key) ?? []).Union(after?.Select(p => p.Key) ?? []))
            if (k is not ("id" or "created_at" or "updated_at") && !JsonNode.DeepEquals(before?[k], after?[k]))
                changes[k] = new JsonObject { ["old"] = before?[k]?.DeepClone(), ["new"] = after?[k]?.DeepClone() };
        return changes;
    }

    static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    static string Random() => Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
}

/// <summary>Readers of JSON values that may be strings, numbers or absent.</summary>
public static class JsonRead
{
    public static string? Str(this JsonNode? n) => n == null ? null
        : n.GetValueKind() == JsonValueKind.String ? n.Deserialize<string>() : n.ToJsonString();

    public static decimal Dec(this JsonNode? n)
        => decimal.TryParse(n.Str(), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

    public static bool Bool(this JsonNode? n) => string.Equals(n.Str(), "true", StringComparison.OrdinalIgnoreCase);
}
