/*
 * Holds the signed-in user or the users/me/ profile, with every field except Id nullable.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Пользователь (вход, профиль users/me/).
/// </summary>
public class UserDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Login and Email are separate keys, and either may be absent.
    /// </summary>
    [JsonPropertyName("login")]
    public string? Login { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }
}
