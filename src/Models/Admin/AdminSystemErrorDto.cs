/*
 * Holds one entry of the server's error journal, with the request path, message, trace text, user
 * email and time of the error.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Ошибка сервера из журнала ошибок
    /// </summary>
    public class AdminSystemErrorDto
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("path")]
        public string? Path { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("traceback")]
        public string? Traceback { get; set; }

        /// <summary>
        /// This is nullable, so an entry can lack a user.
        /// </summary>
        [JsonPropertyName("user_email")]
        public string? UserEmail { get; set; }

        /// <summary>
        /// CreatedAt is not nullable, so a missing key reads as DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }
    }
}
