using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// A company's task status, priority or section choice; Value is what TaskCreateDto sends as *_value.
/// </summary>
public class TaskChoiceDto
{
    /// <summary>
    /// Left out on write while empty, so a new choice goes out without an id.
    /// </summary>
    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public Guid Id { get; set; }

    /// <summary>
    /// "status", "priority" or "section".
    /// </summary>
    [JsonPropertyName("choice_type")]
    public string ChoiceType { get; set; } = "";

    [JsonPropertyName("value")]
    public string Value { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("color")]
    public string? Color { get; set; }
}
