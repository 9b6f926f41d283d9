using System.Text.Json.Serialization;

namespace IxneNia.Models.Clients;

/// <summary>
/// Partial update: fields left null are not sent.
/// </summary>
public class ClientUpdateDto
{
    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }
}
