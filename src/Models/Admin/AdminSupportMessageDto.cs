/*
 * Holds a support-request message as the service administrator sees it, including who sent it, its
 * text, when it was sent and its attachments.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using IxneNia.Models.Support;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Сообщение обращения в поддержку, как его видит администратор сервиса
    /// </summary>
    public class AdminSupportMessageDto
    {
        /// <summary>
        /// Id is a string here, not a Guid as in most other models.
        /// </summary>
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("sender_type")]
        public string? SenderType { get; set; }

        [JsonPropertyName("author_display_name")]
        public string? AuthorDisplayName { get; set; }

        [JsonPropertyName("text")]
        public string? Text { get; set; }

        /// <summary>
        /// CreatedAt is not nullable, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// Initialised to an empty list, so a response without this key still gives an empty list
        /// rather than null.
        /// </summary>
        [JsonPropertyName("attachments")]
        public List<SupportAttachmentDto> Attachments { get; set; } = new();
    }
}
