using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Group of the company's price database.
/// </summary>
public class DatabaseGroup
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}
