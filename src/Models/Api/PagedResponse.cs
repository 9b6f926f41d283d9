using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Страница списка: всего записей, ссылки на соседние страницы и записи страницы.
/// </summary>
public class PagedResponse<T>
{
    [JsonPropertyName("count")]
    public int Count { get; set; }

    [JsonPropertyName("next")]
    public string? Next { get; set; }

    [JsonPropertyName("previous")]
    public string? Previous { get; set; }

    [JsonPropertyName("results")]
    public List<T> Results { get; set; } = new();
}
