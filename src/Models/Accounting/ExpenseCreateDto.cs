/*
 * Extends TransactionBaseDto with the links and flags needed to create an expense, serialized with
 * snake_case keys. It sends only ids, without the display names Expense carries, plus an optional
 * payment status and deferred date.
 */
using System.Text.Json.Serialization;
using IxneNia.Converters;

namespace IxneNia.Models.Accounting
{
    public class ExpenseCreateDto : TransactionBaseDto
    {
        [JsonPropertyName("expense_article")]
        public Guid? ExpenseArticleId { get; set; }

        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }

        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("estimate")]
        public Guid? EstimateId { get; set; }

        [JsonPropertyName("item_id")] 
        public string? ItemId { get; set; }

        [JsonPropertyName("requires_approval")]
        public bool RequiresApproval { get; set; }

        [JsonPropertyName("fund_request_bill")]
        public Guid? FundRequestBillId { get; set; }

        [JsonPropertyName("payment_status")]
        public string? PaymentStatus { get; set; }

        /// <summary>
        /// The deferred date goes through the project's JsonDateConverter instead of default
        /// DateTime serialization.
        /// </summary>
        [JsonPropertyName("deferred_payment_date")]
        [JsonConverter(typeof(JsonDateConverter))]
        public DateTime? DeferredPaymentDate { get; set; }

        /// <summary>
        /// Unless a caller overrides it, every new expense is sent with type "project", unlike the
        /// "operational" default in Expense.
        /// </summary>
        [JsonPropertyName("expense_type")]
        public string? ExpenseType { get; set; } = "project";
    }
}
