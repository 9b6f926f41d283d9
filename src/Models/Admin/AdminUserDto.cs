/*
 * Holds a service user as listed for the administrator. Every field is nullable, so partly filled
 * rows deserialize without error.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Пользователь сервиса в списке администратора
    /// </summary>
    public class AdminUserDto
    {
        /// <summary>
        /// Id is a string here, unlike the Guid in UserDto.
        /// </summary>
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("first_name")]
        public string? FirstName { get; set; }

        [JsonPropertyName("last_name")]
        public string? LastName { get; set; }

        /// <summary>
        /// This is null for a user with no recorded login.
        /// </summary>
        [JsonPropertyName("last_login")]
        public DateTime? LastLogin { get; set; }
    }
}
