/*
 * Request body for creating a client, sent with snake_case keys.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Clients;

/// <summary>
/// The demo fills only the names and Phone, so Email goes out null.
/// </summary>
public class ClientCreateDto
{
    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = "";

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = "";

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }
}
