using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Category of works inside a WorkGroup.
/// </summary>
public class WorkCategory
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("items_count")]
    public int ItemsCount { get; set; }
}
