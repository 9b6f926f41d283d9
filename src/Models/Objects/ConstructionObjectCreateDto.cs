/*
 * Body for creating a construction site for an existing client.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Objects;

public class ConstructionObjectCreateDto
{
    /// <summary>
    /// Must hold an existing client's Id. The demo passes client.Id.
    /// </summary>
    [JsonPropertyName("client")]
    public Guid ClientId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("address")]
    public string? Address { get; set; }
}
