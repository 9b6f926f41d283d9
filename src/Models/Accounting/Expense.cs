/*
 * Represents an expense as returned in JSON. Related records appear both as nullable ids and as
 * matching display strings, so a list can show an account, counterparty, article, client or object
 * without further lookups. The record also carries its payment state, optional deferred date,
 * approval fields and timestamps. Only AccountId is a required Guid; every other link may be
 * absent.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class Expense
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        /// <summary>
        /// Defaults to "operational", while ExpenseCreateDto defaults its ExpenseType to "project".
        /// </summary>
        [JsonPropertyName("expense_type")]
        public string ExpenseType { get; set; } = "operational";

        /// <summary>
        /// IsLoan, IsCredit and IsInvestment are independent booleans, and nothing here stops more
        /// than one from being true.
        /// </summary>
        [JsonPropertyName("is_loan")]
        public bool IsLoan { get; set; }

        [JsonPropertyName("is_credit")]
        public bool IsCredit { get; set; }

        [JsonPropertyName("is_investment")]
        public bool IsInvestment { get; set; }

        // ID счета списания
        [JsonPropertyName("account")]
        public Guid AccountId { get; set; }

        // Имя счета списания
        [JsonPropertyName("account_name")]
        public string? AccountName { get; set; }

        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }

        [JsonPropertyName("counterparty_name")]
        public string? CounterpartyName { get; set; }

        [JsonPropertyName("expense_article")]
        public Guid? ExpenseArticleId { get; set; }

        [JsonPropertyName("expense_article_name")]
        public string? ExpenseArticleName { get; set; }

        [JsonPropertyName("fund_request_bill")]
        public Guid? FundRequestBillId { get; set; }

        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("client_display")]
        public string? ClientDisplay { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("construction_object_name")]
        public string? ConstructionObjectName { get; set; }

        [JsonPropertyName("estimate")]
        public Guid? EstimateId { get; set; }

        /// <summary>
        /// The item reference is a string that defaults to empty rather than null, unlike the
        /// nullable ItemId in ExpenseCreateDto.
        /// </summary>
        [JsonPropertyName("item_id")]
        public string ItemId { get; set; } = "";

        [JsonPropertyName("amount")]
        public decimal Amount { get; set; }

        [JsonPropertyName("date")]
        public DateTime Date { get; set; }

        /// <summary>
        /// The deferred date is nullable, and here it uses default DateTime handling rather than
        /// the converter applied in ExpenseCreateDto.
        /// </summary>
        [JsonPropertyName("deferred_payment_date")]
        public DateTime? DeferredPaymentDate { get; set; }

        [JsonPropertyName("is_cash")]
        public bool IsCash { get; set; }

        /// <summary>
        /// Payment status is a free string code that starts as "not_paid" when JSON omits it.
        /// </summary>
        [JsonPropertyName("payment_status")]
        public string PaymentStatus { get; set; } = "not_paid";

        [JsonPropertyName("description")]
        public string Description { get; set; } = "";

        [JsonPropertyName("comment")]
        public string Comment { get; set; } = "";

        [JsonPropertyName("requires_closing_doc")]
        public bool RequiresClosingDoc { get; set; }

        [JsonPropertyName("requires_approval")]
        public bool RequiresApproval { get; set; }

        /// <summary>
        /// The approver and approval time are nullable and sit alongside the RequiresApproval flag.
        /// </summary>
        [JsonPropertyName("approved_by")]
        public Guid? ApprovedById { get; set; }

        [JsonPropertyName("approved_at")]
        public DateTime? ApprovedAt { get; set; }

        [JsonPropertyName("created_by")]
        public Guid? CreatedById { get; set; }

        /// <summary>
        /// Both timestamps are nullable, so a record can exist without them.
        /// </summary>
        [JsonPropertyName("created_at")]
        public DateTime? CreatedAt { get; set; }

        [JsonPropertyName("updated_at")]
        public DateTime? UpdatedAt { get; set; }
    }
}
