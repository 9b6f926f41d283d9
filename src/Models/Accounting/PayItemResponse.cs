using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Answer to paying or unpaying an estimate line: the line's paid total after the call.
/// </summary>
public class PayItemResponse
{
    [JsonPropertyName("item_id")]
    public string ItemId { get; set; } = "";

    [JsonPropertyName("paid_amount")]
    public decimal PaidAmount { get; set; }
}
