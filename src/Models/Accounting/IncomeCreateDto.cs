/*
 * Extends TransactionBaseDto with the article, client, object, estimate and counterparty links
 * needed to create an income, each optional.
 */
using System.Text.Json.Serialization;
using IxneNia.Converters;

namespace IxneNia.Models.Accounting
{
    public class IncomeCreateDto : TransactionBaseDto
    {
        [JsonPropertyName("income_article")]
        public Guid? IncomeArticleId { get; set; }

        /// <summary>
        /// ClientId, PayerClientId and ProjectClientId are three separate optional links, so the
        /// paying client and the project's client can differ.
        /// </summary>
        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("payer_client")]
        public Guid? PayerClientId { get; set; }

        [JsonPropertyName("project_client")]
        public Guid? ProjectClientId { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("estimate")]
        public Guid? EstimateId { get; set; }

        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }

        /// <summary>
        /// IncomeType has no default, unlike ExpenseType in ExpenseCreateDto.
        /// </summary>
        [JsonPropertyName("income_type")]
        public string? IncomeType { get; set; }
    }
}
