/*
 * Carries one payment made against an estimate line, mapped to snake_case JSON keys.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// One payment recorded against an estimate line.
/// </summary>
public class EstimateItemPaymentDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// The line id is a string here, not a Guid, the same as PayItemResponse.ItemId.
    /// </summary>
    [JsonPropertyName("item_id")]
    public string ItemId { get; set; } = "";

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    /// <summary>
    /// Comment is nullable, so a payment may carry none.
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
