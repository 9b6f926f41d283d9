/*
 * Holds a document template category: its id, name and optional description.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Documents;

/// <summary>
/// Category of document templates.
/// </summary>
public class DocumentTemplateCategory
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    /// <summary>
    /// Description is nullable, so a category may have none.
    /// </summary>
    [JsonPropertyName("description")]
    public string? Description { get; set; }
}
