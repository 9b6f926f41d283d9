/*
 * Counts estimate lines by change state.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates;

/// <summary>
/// Counts of estimate lines by change state.
/// </summary>
public class DiffSummary
{
    /// <summary>
    /// Total is read as sent. Nothing here checks it against the sum of the other counts.
    /// </summary>
    [JsonPropertyName("total")]
    public int Total { get; set; }

    [JsonPropertyName("added")]
    public int Added { get; set; }

    [JsonPropertyName("modified")]
    public int Modified { get; set; }

    [JsonPropertyName("deleted")]
    public int Deleted { get; set; }

    [JsonPropertyName("unchanged")]
    public int Unchanged { get; set; }

    /// <summary>
    /// HasChanges is taken as sent, not derived from Added, Modified or Deleted.
    /// </summary>
    [JsonPropertyName("has_changes")]
    public bool HasChanges { get; set; }
}
