/*
 * Holds one income record exchanged with the server, mapping snake_case JSON keys to properties.
 * Most references appear as a nullable Guid paired with a display string. Three separate client
 * references (client, payer_client, project_client) may all be present at once.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class Income
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("client_display")]
        public string? ClientDisplay { get; set; }

        [JsonPropertyName("payer_client")]
        public Guid? PayerClientId { get; set; }

        [JsonPropertyName("payer_client_display")]
        public string? PayerClientDisplay { get; set; }


        [JsonPropertyName("project_client")]
        public Guid? ProjectClientId { get; set; }

        [JsonPropertyName("project_client_display")]
        public string? ProjectClientDisplay { get; set; }


        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("construction_object_name")]
        public string? ConstructionObjectName { get; set; }

        [JsonPropertyName("estimate")]
        public Guid? EstimateId { get; set; }

        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }

        [JsonPropertyName("counterparty_display")]
        public string? CounterpartyDisplay { get; set; }

        /// <summary>
        /// IsLoan, IsCredit, IsInvestment and IsCash are independent; nothing here stops several of
        /// them from being true together.
        /// </summary>
        [JsonPropertyName("is_loan")]
        public bool IsLoan { get; set; }

        [JsonPropertyName("is_credit")]
        public bool IsCredit { get; set; }

        [JsonPropertyName("is_investment")]
        public bool IsInvestment { get; set; }

        [JsonPropertyName("is_cash")]
        public bool IsCash { get; set; }

        /// <summary>
        /// Non-nullable strings start out empty, so a payload that omits the key still yields an
        /// empty string rather than null.
        /// </summary>
        [JsonPropertyName("payment_account")]
        public string PaymentAccount { get; set; } = "";

        [JsonPropertyName("amount")]
        public decimal Amount { get; set; }

        /// <summary>
        /// Date is not nullable, so a missing key leaves DateTime.MinValue, unlike CreatedAt.
        /// </summary>
        [JsonPropertyName("date")]
        public DateTime Date { get; set; }

        [JsonPropertyName("account")]
        public Guid? AccountId { get; set; }

        /// <summary>
        /// The account display text travels under account_name, not under an *_display key like the
        /// other display fields.
        /// </summary>
        [JsonPropertyName("account_name")]
        public string? AccountDisplay { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; } = "";

        [JsonPropertyName("document_number")]
        public string DocumentNumber { get; set; } = "";

        [JsonPropertyName("comment")]
        public string Comment { get; set; } = "";

        /// <summary>
        /// Defaults to "operational" when the key is absent.
        /// </summary>
        [JsonPropertyName("income_type")]
        public string IncomeType { get; set; } = "operational";

        [JsonPropertyName("income_article")]
        public Guid? IncomeArticleId { get; set; }

        [JsonPropertyName("income_article_name")]
        public string? IncomeArticleName { get; set; }


        /// <summary>
        /// The file key is read as a plain string into FileUrl.
        /// </summary>
        [JsonPropertyName("file")]
        public string? FileUrl { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime? CreatedAt { get; set; }
    }
}
