/*
 * Gives three shapes of a price database item. DatabaseItem is read with its id,
 * DatabaseItemCreate sends the same fields without an id, and DatabaseItemUpdate makes every field
 * nullable for partial changes.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Datebase;

/// <summary>
/// Price database item: a work or resource with its unit and price.
/// </summary>
public class DatabaseItem
{
    /// <summary>
    /// Id is a string, not a Guid, the same as DatabaseGroup.Id, which GroupId refers to.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = "";

    /// <summary>
    /// GroupId is nullable, so an item may belong to no group.
    /// </summary>
    [JsonPropertyName("group")]
    public string? GroupId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = "";

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    /// <summary>
    /// ResourceType is carried as a plain string with an empty default.
    /// </summary>
    [JsonPropertyName("resource_type")]
    public string ResourceType { get; set; } = "";
}

/// <summary>
/// Create body: the same keys as DatabaseItem except id, because the server assigns the id.
/// </summary>
public class DatabaseItemCreate
{
    [JsonPropertyName("group")]
    public string? GroupId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("unit")]
    public string Unit { get; set; } = "";

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    [JsonPropertyName("resource_type")]
    public string ResourceType { get; set; } = "";
}

/// <summary>
/// Partial update: fields left null are not sent.
/// </summary>
public class DatabaseItemUpdate
{
    [JsonPropertyName("group")]
    public string? GroupId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("unit")]
    public string? Unit { get; set; }

    /// <summary>
    /// Price is nullable so that "not changed" is distinct from a price of 0. A non-nullable
    /// decimal would always send 0.
    /// </summary>
    [JsonPropertyName("price")]
    public decimal? Price { get; set; }

    [JsonPropertyName("resource_type")]
    public string? ResourceType { get; set; }
}
