/*
 * Describes changes to one bill. Most fields are nullable so they can be left unset, while
 * IsDeleted and ClearDeferredPaymentDate are plain bools that default to false.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

public class FundRequestBillUpdateDto
{
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("counterparty")]
    public Guid? CounterpartyId { get; set; }

    [JsonPropertyName("counterparty_name")]
    public string? CounterpartyName { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("amount")]
    public decimal? Amount { get; set; }

    [JsonPropertyName("discount_percent")]
    public decimal? DiscountPercent { get; set; }

    [JsonPropertyName("payment_method")]
    public PaymentMethod? PaymentMethod { get; set; }

    [JsonPropertyName("operational_cashbox")]
    public string? OperationalCashbox { get; set; }

    /// <summary>
    /// Uses only the object form of the items, without the converter that FundRequestBill applies.
    /// </summary>
    [JsonPropertyName("estimate_item_ids")]
    public List<FundRequestBillItemDto>? EstimateItems { get; set; }
    
    [JsonPropertyName("is_deleted")]
    public bool IsDeleted { get; set; }
    
    [JsonPropertyName("deferred_payment_date")]
    public DateTime? DeferredPaymentDate { get; set; }

    /// <summary>
    /// Kept as a separate flag from DeferredPaymentDate, so a null date and a request to clear it
    /// are sent as different values.
    /// </summary>
    [JsonPropertyName("clear_deferred_payment_date")]
    public bool ClearDeferredPaymentDate { get; set; }
}
