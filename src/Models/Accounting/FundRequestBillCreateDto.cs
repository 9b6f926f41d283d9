/*
 * Carries one bill of a new fund request; FundRequestCreateDto.ValidateOrThrow checks each
 * instance against the request type.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class FundRequestBillCreateDto
    {
        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }

        [JsonPropertyName("counterparty_name")]
        public string? CounterpartyName { get; set; }

        [JsonPropertyName("comment")]
        public string? Comment { get; set; }

        [JsonPropertyName("amount")]
        public decimal Amount { get; set; }

        [JsonPropertyName("discount_percent")]
        public decimal? DiscountPercent { get; set; }

        [JsonPropertyName("payment_method")]
        public PaymentMethod PaymentMethod { get; set; }

        [JsonPropertyName("operational_cashbox")]
        public string? OperationalCashbox { get; set; }

        // local-only (не отправляем на сервер)
        [JsonIgnore]
        public bool RequiresInvoiceDocument { get; set; } = true;

        /// <summary>
        /// Project references use client_id, construction_object_id and estimate_id here, unlike
        /// the unsuffixed keys of FundRequestBill. ValidateOrThrow requires either all three or
        /// none, depending on the request type.
        /// </summary>
        [JsonPropertyName("client_id")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("construction_object_id")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("estimate_id")]
        public Guid? EstimateId { get; set; }

        /// <summary>
        /// No custom converter is attached, so items are written and read only as objects with
        /// their amounts.
        /// </summary>
        [JsonPropertyName("estimate_item_ids")]
        public List<FundRequestBillItemDto>? EstimateItems { get; set; }
    }
}
