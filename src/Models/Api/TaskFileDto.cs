using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// File attached to a task.
/// </summary>
public class TaskFileDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; } = "";

    [JsonPropertyName("download_url")]
    public string? DownloadUrl { get; set; }
}
