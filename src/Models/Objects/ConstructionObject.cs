/*
 * Holds a client's construction site with a Guid link to that client.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Objects;

/// <summary>
/// Construction site of a client.
/// </summary>
public class ConstructionObject
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Holds the owning client's Id. The demo creates the site from client.Id.
    /// </summary>
    [JsonPropertyName("client")]
    public Guid ClientId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("address")]
    public string? Address { get; set; }
}
