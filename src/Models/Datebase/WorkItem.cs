using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Work from the price database that an estimate line can link to.
/// </summary>
public class WorkItem
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = "";

    [JsonPropertyName("price")]
    public decimal Price { get; set; }
}
