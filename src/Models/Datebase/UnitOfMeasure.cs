/*
 * Holds one shared unit of measure: its id, a short symbol and an optional full name.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Shared unit of measure.
/// </summary>
public class UnitOfMeasure
{
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    [JsonPropertyName("symbol")]
    public string Symbol { get; set; } = "";

    /// <summary>
    /// FullName is nullable, while Symbol defaults to an empty string.
    /// </summary>
    [JsonPropertyName("full_name")]
    public string? FullName { get; set; }
}
