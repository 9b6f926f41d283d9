using System.Text.Json.Serialization;

namespace IxneNia.Models.Clients;

/// <summary>
/// Client of the company; Status is computed by the server.
/// </summary>
public class Client
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("first_name")]
    public string FirstName { get; set; } = "";

    [JsonPropertyName("last_name")]
    public string LastName { get; set; } = "";

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }

    [JsonPropertyName("email")]
    public string? Email { get; set; }

    [JsonPropertyName("status")]
    public ClientStatus Status { get; set; }
}
