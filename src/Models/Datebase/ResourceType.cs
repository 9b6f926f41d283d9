using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Resource type (work, material, ...) with its display colour; the id is null until the server assigns it.
/// </summary>
public class ResourceType
{
    [JsonPropertyName("id")]
    public string? Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("color")]
    public string? Color { get; set; }
}
