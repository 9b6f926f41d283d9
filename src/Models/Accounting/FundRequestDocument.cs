using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// File attached to a fund request bill; Kind is the upload's kind ("invoice", ...).
/// </summary>
public class FundRequestDocument
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("kind")]
    public string Kind { get; set; } = "";

    [JsonPropertyName("file")]
    public string? FileUrl { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; } = "";

    [JsonPropertyName("uploaded_at")]
    public DateTime? UploadedAt { get; set; }
}
