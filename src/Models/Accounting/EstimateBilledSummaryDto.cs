/*
 * Summarizes what has been billed and paid against an estimate in three levels: overall totals, a
 * per-item summary in a dictionary, and a list of individual billing entries for each item. Each
 * total is its own deserialized field, and none of these classes sums the lower levels to produce
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class EstimateBilledSummaryDto
    {
        [JsonPropertyName("total_billed")]
        public decimal TotalBilled { get; set; }

        [JsonPropertyName("total_paid")]
        public decimal TotalPaid { get; set; }

        /// <summary>
        /// The dictionary uses string keys and starts empty, so a missing JSON field still gives an
        /// empty dictionary rather than null.
        /// </summary>
        [JsonPropertyName("items")]
        public Dictionary<string, BilledItemSummary> Items { get; set; } = new Dictionary<string, BilledItemSummary>();
    }

    public class BilledItemSummary
    {
        [JsonPropertyName("billed_amount")]
        public decimal BilledAmount { get; set; }

        [JsonPropertyName("billed_quantity")]
        public decimal BilledQuantity { get; set; }

        [JsonPropertyName("paid_amount")]
        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Details holds one entry per billing record for the item, each with its own status and
        /// counterparty.
        /// </summary>
        [JsonPropertyName("details")]
        public List<BilledItemDetail> Details { get; set; } = new List<BilledItemDetail>();
    }

    public class BilledItemDetail
    {
        [JsonPropertyName("billed_amount")]
        public decimal BilledAmount { get; set; }
        [JsonPropertyName("billed_quantity")]
        public decimal BilledQuantity { get; set; }
        [JsonPropertyName("comment")]
        public string? Comment { get; set; }
        /// <summary>
        /// The percentage is nullable, so an entry may have only an amount and a quantity.
        /// </summary>
        [JsonPropertyName("billing_percent")]
        public decimal? BillingPercent { get; set; }
        [JsonPropertyName("status")]
        public FundRequestStatus Status { get; set; }
        [JsonPropertyName("counterparty")]
        public Guid? CounterpartyId { get; set; }
        [JsonPropertyName("counterparty_name")]
        public string? CounterpartyName { get; set; }
        /// <summary>
        /// The group key is an opaque string taken as given from the payload.
        /// </summary>
        [JsonPropertyName("group_key")]
        public string? GroupKey { get; set; }
    }
}
