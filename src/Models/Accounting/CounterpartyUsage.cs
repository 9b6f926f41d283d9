/*
 * Reports, for one counterparty, how many bills, bill items, incomes, expenses and operations
 * refer to it. HasUsage arrives as its own JSON field and is not computed from the counts in this
 * class.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class CounterpartyUsage
    {
        [JsonPropertyName("counterparty")]
        public Guid CounterpartyId { get; set; }

        [JsonPropertyName("bills_count")]
        public int BillsCount { get; set; }

        [JsonPropertyName("bill_items_count")]
        public int BillItemsCount { get; set; }

        [JsonPropertyName("incomes_count")]
        public int IncomesCount { get; set; }

        [JsonPropertyName("expenses_count")]
        public int ExpensesCount { get; set; }

        [JsonPropertyName("operations_count")]
        public int OperationsCount { get; set; }

        [JsonPropertyName("has_usage")]
        public bool HasUsage { get; set; }
    }
}
