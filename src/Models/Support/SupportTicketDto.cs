/*
 * Describes support tickets, their messages and attachments as JSON shapes, with each property
 * bound to a snake_case key. A list item carries summary fields and derives its status text and
 * color locally. The details type adds the channel, timestamps and conversation on top of the same
 * fields. Nested lists start empty, so a response that omits those keys yields empty collections.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Support
{
    public class SupportTicketListItemDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("ticket_number")]
        public string TicketNumber { get; set; } = "";

        [JsonPropertyName("subject")]
        public string Subject { get; set; } = "";

        [JsonPropertyName("status")]
        public string Status { get; set; } = "";

        [JsonPropertyName("status_display")]
        public string StatusDisplay { get; set; } = "";

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("updated_at")]
        public DateTime UpdatedAt { get; set; }

        [JsonPropertyName("last_message_at")]
        public DateTime LastMessageAt { get; set; }

        [JsonPropertyName("last_message_preview")]
        public string LastMessagePreview { get; set; } = "";

        [JsonPropertyName("has_unread_messages")]
        public bool HasUnreadMessages { get; set; }

        /// <summary>
        /// The check ignores case, so "Closed" and "RESOLVED" count as resolved. The switches in
        /// StatusText and StatusColor compare exactly, so those same values fall to their last
        /// branch.
        /// </summary>
        [JsonIgnore]
        public bool IsResolvedStatus => string.Equals(Status, "resolved", StringComparison.OrdinalIgnoreCase)
                                       || string.Equals(Status, "closed", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// True for every other value, including "open", an empty status and unknown codes.
        /// </summary>
        [JsonIgnore]
        public bool IsInProgressStatus => !IsResolvedStatus;

        // Эти свойства не участвуют в десериализации JSON из API,
        // поэтому помечаем их [JsonIgnore], чтобы не пугать лишними WARN-логами на сервере.
        [JsonIgnore]
        public string StatusText => Status switch
        {
            "open" => "Новый",
            "resolved" or "closed" => "Закрыт",
            "waiting_user" or "in_progress" => "Ждет ответа",
            _ => StatusDisplay
        };

        /// <summary>
        /// Returns a color name, not a color value. An unrecognised status, including an empty
        /// string, gets "Gray400", while StatusText falls back to the server's StatusDisplay.
        /// </summary>
        [JsonIgnore]
        public string StatusColor => Status switch
        {
            "open" => "BrandPrimary",
            "resolved" or "closed" => "SuccessColor",
            "waiting_user" or "in_progress" => "WarningColor",
            _ => "Gray400"
        };
    }

    /// <summary>
    /// Inherits every list-item field, so a details response also fills Status and the derived
    /// status properties. The three timestamps are nullable and stay null when their key is missing
    /// or null.
    /// </summary>
    public class SupportTicketDetailsDto : SupportTicketListItemDto
    {
        [JsonPropertyName("channel")]
        public string Channel { get; set; } = "";

        [JsonPropertyName("first_response_at")]
        public DateTime? FirstResponseAt { get; set; }

        [JsonPropertyName("resolved_at")]
        public DateTime? ResolvedAt { get; set; }

        [JsonPropertyName("closed_at")]
        public DateTime? ClosedAt { get; set; }

        [JsonPropertyName("messages")]
        public List<SupportMessageDto> Messages { get; set; } = new();
    }

    public class SupportMessageDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("sender_type")]
        public string SenderType { get; set; } = "";

        [JsonPropertyName("author_display_name")]
        public string AuthorDisplayName { get; set; } = "";

        [JsonPropertyName("text")]
        public string Text { get; set; } = "";

        [JsonPropertyName("is_internal")]
        public bool IsInternal { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Each message carries its own attachment list, so a ticket's files are reached through
        /// its messages.
        /// </summary>
        [JsonPropertyName("attachments")]
        public List<SupportAttachmentDto> Attachments { get; set; } = new();
    }

    public class SupportAttachmentDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("original_name")]
        public string OriginalName { get; set; } = "";

        [JsonPropertyName("file_type")]
        public string FileType { get; set; } = "";

        /// <summary>
        /// A 64-bit count, so sizes beyond the Int32 range still deserialize.
        /// </summary>
        [JsonPropertyName("file_size")]
        public long FileSize { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("download_url")]
        public string DownloadUrl { get; set; }
    }
}
