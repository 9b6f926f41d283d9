/*
 * Holds an estimate template category: its id, name and optional description.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates;

public class EstimateTemplateCategory
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("description")]
    public string? Description { get; set; }
}
