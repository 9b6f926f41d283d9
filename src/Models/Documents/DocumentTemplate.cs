/*
 * JSON model of a document template. JsonPropertyName maps its snake_case keys, and three
 * read-only display strings are built from its fields.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Documents;

public class DocumentTemplate
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("company")]
    public Guid? CompanyId { get; set; }

    [JsonPropertyName("category")]
    public Guid? CategoryId { get; set; }

    [JsonPropertyName("category_name")]
    public string? CategoryName { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("file_name")]
    public string FileName { get; set; } = "";

    [JsonPropertyName("download_url")]
    public string? DownloadUrl { get; set; }

    [JsonPropertyName("variables")]
    public List<string> Variables { get; set; } = new();

    [JsonPropertyName("source")]
    public string Source { get; set; } = "";

    [JsonPropertyName("is_global")]
    public bool IsGlobal { get; set; }

    [JsonPropertyName("is_readonly")]
    public bool IsReadonly { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The label is chosen only by IsGlobal; the Source string is not consulted.
    /// </summary>
    public string SourceText =>
        IsGlobal ? "Общий шаблон" : "Мой шаблон";

    /// <summary>
    /// A null, empty or whitespace-only category name falls back to the no-category label.
    /// </summary>
    public string CategoryText =>
        string.IsNullOrWhiteSpace(CategoryName) ? "Без категории" : CategoryName;

    /// <summary>
    /// Joins the variable names with a comma and a space, so ["client", "date"] becomes "client,
    /// date". An empty list shows the not-found label.
    /// </summary>
    public string VariablesText =>
        Variables.Count == 0
            ? "Переменные не найдены"
            : string.Join(", ", Variables);
}
