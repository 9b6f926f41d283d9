/*
 * Carries one support ticket for an admin list as JSON-mapped properties, where each property is
 * bound to a snake_case key. Status and StatusKey are separate fields, and HasNewMessages and
 * MessageStatus track message activity apart from the ticket's own state.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    public class AdminSupportTicketDto
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("subject")]
        public string? Subject { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("status_key")]
        public string? StatusKey { get; set; }

        [JsonPropertyName("message_status")]
        public string? MessageStatus { get; set; }

        /// <summary>
        /// Non-nullable, so a response without this key deserializes as false rather than null.
        /// </summary>
        [JsonPropertyName("has_new_messages")]
        public bool HasNewMessages { get; set; }

        [JsonPropertyName("user_email")]
        public string? UserEmail { get; set; }

        [JsonPropertyName("company_name")]
        public string? CompanyName { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("is_closed")]
        public bool IsClosed { get; set; }
    }
}
