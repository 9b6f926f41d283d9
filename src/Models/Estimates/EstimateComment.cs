/*
 * Holds one comment on an estimate: its author's name, its text and when it was written.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates;

public class EstimateComment
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("author_name")]
    public string AuthorName { get; set; } = "";

    [JsonPropertyName("text")]
    public string Text { get; set; } = "";

    /// <summary>
    /// CreatedAt is not nullable, so a missing key reads as DateTime.MinValue.
    /// </summary>
    [JsonPropertyName("created_at")]
    public DateTime CreatedAt { get; set; }
}
