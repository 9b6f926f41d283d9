/*
 * Describes one estimate item billed on a fund request bill, using the estimate item's id plus the
 * billed quantity, price and amount.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// One estimate item billed on a fund request bill.
/// </summary>
public class FundRequestBillItemDto
{
    [JsonPropertyName("estimate_item_id")]
    public Guid EstimateItemId { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("quantity")]
    public decimal Quantity { get; set; }

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    /// <summary>
    /// Amount is a separate field. Nothing here computes it from Quantity and Price.
    /// </summary>
    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// This is nullable, unlike EstimateItemId, so a billed item may have no counterparty.
    /// </summary>
    [JsonPropertyName("counterparty")]
    public Guid? CounterpartyId { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
