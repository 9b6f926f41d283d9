/*
 * Carries an estimate as received in JSON, mapped by snake_case keys, together with two separate
 * item snapshots, a pending-changes flag with the ids of changed items, and the estimate's
 * payments and documents.
 */
using System.Text.Json.Serialization;
using IxneNia.Models.Estimates;

namespace IxneNia.Models.Accounting
{
    public class AccountingEstimate
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid ConstructionObjectId { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [JsonPropertyName("status")]
        public EstimateStatus Status { get; set; }

        [JsonPropertyName("estimate_markup_percent")]
        public decimal EstimateMarkupPercent { get; set; }

        /// <summary>
        /// Both snapshot lists start empty, but they are nullable, so a JSON null replaces the
        /// empty list with null and readers must check for it.
        /// </summary>
        [JsonPropertyName("items_snapshot")]
        public List<EstimateItem>? ItemsSnapshot { get; set; } = new();

        [JsonPropertyName("accounting_items_snapshot")]
        public List<EstimateItem>? AccountingItemsSnapshot { get; set; } = new();

        [JsonPropertyName("has_pending_changes")]
        public bool HasPendingChanges { get; set; }

        /// <summary>
        /// Item ids here are plain strings, not Guids.
        /// </summary>
        [JsonPropertyName("changed_item_ids")]
        public List<string> ChangedItemIds { get; set; } = new();

        [JsonPropertyName("payments")]
        public List<EstimateItemPaymentDto> Payments { get; set; } = new();

        [JsonPropertyName("documents")]
        public List<EstimateDocument> Documents { get; set; } = new();
    }
}
