/*
 * Describes one audit record read from JSON: who acted, the action and section, the affected
 * object, the old and new values per key, and the request's address and agent. Its two computed
 * display properties are marked JsonIgnore, so they are never read from or written to JSON.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class AuditLogEntry
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("company")]
        public Guid? CompanyId { get; set; }

        [JsonPropertyName("user")]
        public Guid? UserId { get; set; }

        [JsonPropertyName("user_name")]
        public string UserName { get; set; } = "";

        [JsonPropertyName("user_login")]
        public string UserLogin { get; set; } = "";

        [JsonPropertyName("action")]
        public string Action { get; set; } = "";

        [JsonPropertyName("action_display")]
        public string ActionDisplay { get; set; } = "";

        [JsonPropertyName("section")]
        public string Section { get; set; } = "";

        [JsonPropertyName("section_display")]
        public string SectionDisplay { get; set; } = "";

        [JsonPropertyName("model_name")]
        public string ModelName { get; set; } = "";

        [JsonPropertyName("object_id")]
        public string ObjectId { get; set; } = "";

        [JsonPropertyName("object_label")]
        public string ObjectLabel { get; set; } = "";

        /// <summary>
        /// Starts as an empty dictionary, so an entry whose JSON omits changes still yields a
        /// non-null map.
        /// </summary>
        [JsonPropertyName("changes")]
        public Dictionary<string, AuditFieldChange> Changes { get; set; } = new();

        [JsonPropertyName("ip_address")]
        public string? IpAddress { get; set; }

        [JsonPropertyName("user_agent")]
        public string UserAgent { get; set; } = "";

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Falls back to UserLogin when UserName is null, empty or whitespace; for example,
        /// UserName "  " with UserLogin "login1" gives "login1".
        /// </summary>
        [JsonIgnore]
        public string ActorDisplay => string.IsNullOrWhiteSpace(UserName) ? UserLogin : UserName;

        [JsonIgnore]
        public string ObjectDisplay => string.IsNullOrWhiteSpace(ObjectLabel) ? ObjectId : ObjectLabel;
    }

    /// <summary>
    /// Old and New are typed object, so System.Text.Json fills them with JsonElement values, and
    /// callers must check each value's kind before using it.
    /// </summary>
    public class AuditFieldChange
    {
        [JsonPropertyName("old")]
        public object? Old { get; set; }

        [JsonPropertyName("new")]
        public object? New { get; set; }
    }
}
