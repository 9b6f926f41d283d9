/*
 * Holds owner-facing financial report data read from JSON: a summary of planned, ordered,
 * committed and actual money figures, project-level rows and estimate-item rows. Both row types
 * and the estimate summary inherit every summary figure, so each row carries the same metrics as
 * the totals, and System.Text.Json reads the inherited properties from the same JSON object level
 * as the row's own fields. The classes only store values; nothing here computes or checks them.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    /// <summary>
    /// Every figure is a non-nullable decimal, so a property missing from the JSON stays 0 and
    /// cannot be told apart from a real zero; percent fields are not range-checked here.
    /// </summary>
    public class OwnerProjectReportSummary
    {
        [JsonPropertyName("planned_sale")]
        public decimal PlannedSale { get; set; }

        [JsonPropertyName("planned_cost")]
        public decimal PlannedCost { get; set; }

        [JsonPropertyName("planned_profit")]
        public decimal PlannedProfit { get; set; }

        [JsonPropertyName("planned_markup_amount")]
        public decimal PlannedMarkupAmount { get; set; }

        [JsonPropertyName("planned_margin_percent")]
        public decimal PlannedMarginPercent { get; set; }

        [JsonPropertyName("fact_income")]
        public decimal FactIncome { get; set; }

        [JsonPropertyName("fact_cost")]
        public decimal FactCost { get; set; }

        [JsonPropertyName("ordered_cost")]
        public decimal OrderedCost { get; set; }

        [JsonPropertyName("committed_cost")]
        public decimal CommittedCost { get; set; }

        [JsonPropertyName("outstanding_liabilities")]
        public decimal OutstandingLiabilities { get; set; }

        /// <summary>Отправлено заказчику, но утверждение ещё не подтверждено.</summary>
        [JsonPropertyName("pending_approval_cost")]
        public decimal PendingApprovalCost { get; set; }

        /// <summary>Остаток сметы после уже подтверждённых заявок, включая ожидающие согласования.</summary>
        [JsonPropertyName("budget_balance")]
        public decimal BudgetBalance { get; set; }

        /// <summary>
        /// Variance figures come as amount and percent pairs, and nothing here links the two, so
        /// each is kept exactly as sent.
        /// </summary>
        [JsonPropertyName("ordered_variance_amount")]
        public decimal OrderedVarianceAmount { get; set; }

        [JsonPropertyName("ordered_variance_percent")]
        public decimal OrderedVariancePercent { get; set; }

        [JsonPropertyName("fact_variance_amount")]
        public decimal FactVarianceAmount { get; set; }

        [JsonPropertyName("fact_variance_percent")]
        public decimal FactVariancePercent { get; set; }

        /// <summary>
        /// Savings, overrun and net variance are separate fields; no code here derives one from the
        /// others.
        /// </summary>
        [JsonPropertyName("savings_amount")]
        public decimal SavingsAmount { get; set; }

        [JsonPropertyName("overrun_amount")]
        public decimal OverrunAmount { get; set; }

        [JsonPropertyName("net_variance_amount")]
        public decimal NetVarianceAmount { get; set; }

        [JsonPropertyName("forecast_cost")]
        public decimal ForecastCost { get; set; }

        [JsonPropertyName("remaining_cost")]
        public decimal RemainingCost { get; set; }

        [JsonPropertyName("income_execution_percent")]
        public decimal IncomeExecutionPercent { get; set; }

        [JsonPropertyName("cost_execution_percent")]
        public decimal CostExecutionPercent { get; set; }

        [JsonPropertyName("cash_result")]
        public decimal CashResult { get; set; }

        [JsonPropertyName("profit")]
        public decimal Profit { get; set; }

        [JsonPropertyName("forecast_profit")]
        public decimal ForecastProfit { get; set; }

        [JsonPropertyName("forecast_margin_percent")]
        public decimal ForecastMarginPercent { get; set; }

        [JsonPropertyName("coverage_ratio_percent")]
        public decimal CoverageRatioPercent { get; set; }

        [JsonPropertyName("cash_gap_amount")]
        public decimal CashGapAmount { get; set; }

        [JsonPropertyName("unfunded_ordered_amount")]
        public decimal UnfundedOrderedAmount { get; set; }
    }

    /// <summary>
    /// A project-level row: the inherited figures describe this row, and the fields below identify
    /// what it belongs to and flag it.
    /// </summary>
    public class OwnerProjectReportRow : OwnerProjectReportSummary
    {
        /// <summary>
        /// Unlike the other strings here, RowId has no initializer, so it stays null when the JSON
        /// omits row_id even though its type is not declared nullable.
        /// </summary>
        [JsonPropertyName("row_id")]
        public string RowId { get; set; }

        [JsonPropertyName("row_type")]
        public string RowType { get; set; } = "";

        [JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [JsonPropertyName("subtitle")]
        public string Subtitle { get; set; } = "";

        /// <summary>
        /// Linked ids are nullable while their matching names default to empty, so a row without a
        /// client has ClientId null and ClientName "" unless the JSON sends null for the name.
        /// </summary>
        [JsonPropertyName("client_id")]
        public string? ClientId { get; set; }

        [JsonPropertyName("client_name")]
        public string ClientName { get; set; } = "";

        [JsonPropertyName("construction_object_id")]
        public string? ConstructionObjectId { get; set; }

        [JsonPropertyName("construction_object_name")]
        public string ConstructionObjectName { get; set; } = "";

        [JsonPropertyName("estimate_id")]
        public string? EstimateId { get; set; }

        /// <summary>
        /// The has_* flags and is_problem are read as sent and default to false when missing; they
        /// are not computed from the amounts in this class.
        /// </summary>
        [JsonPropertyName("has_overrun")]
        public bool HasOverrun { get; set; }

        [JsonPropertyName("has_cash_gap")]
        public bool HasCashGap { get; set; }

        [JsonPropertyName("has_pending_approval")]
        public bool HasPendingApproval { get; set; }

        [JsonPropertyName("has_outstanding_liabilities")]
        public bool HasOutstandingLiabilities { get; set; }

        [JsonPropertyName("is_problem")]
        public bool IsProblem { get; set; }
    }

    /// <summary>
    /// Summary and Rows start as new objects, so a body without those keys still deserializes to
    /// non-null values; an explicit JSON null would still replace them.
    /// </summary>
    public class OwnerEstimateItemsReport
    {
        [JsonPropertyName("estimate_id")]
        public string EstimateId { get; set; } = "";

        [JsonPropertyName("estimate_title")]
        public string EstimateTitle { get; set; } = "";

        [JsonPropertyName("summary")]
        public OwnerEstimateItemsSummary Summary { get; set; } = new();

        [JsonPropertyName("rows")]
        public List<OwnerEstimateItemRow> Rows { get; set; } = new();
    }

    /// <summary>
    /// Adds item counts and off-estimate ordered and actual cost totals to the inherited summary
    /// figures for one estimate.
    /// </summary>
    public class OwnerEstimateItemsSummary : OwnerProjectReportSummary
    {
        [JsonPropertyName("items_count")]
        public int ItemsCount { get; set; }

        [JsonPropertyName("risky_items_count")]
        public int RiskyItemsCount { get; set; }

        [JsonPropertyName("off_estimate_items_count")]
        public int OffEstimateItemsCount { get; set; }

        [JsonPropertyName("off_estimate_ordered_cost")]
        public decimal OffEstimateOrderedCost { get; set; }

        [JsonPropertyName("off_estimate_fact_cost")]
        public decimal OffEstimateFactCost { get; set; }
    }

    /// <summary>
    /// One estimate line; it declares its own Title and Subtitle because it derives from the
    /// summary, not from OwnerProjectReportRow.
    /// </summary>
    public class OwnerEstimateItemRow : OwnerProjectReportSummary
    {
        [JsonPropertyName("item_id")]
        public string ItemId { get; set; } = "";

        [JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [JsonPropertyName("subtitle")]
        public string Subtitle { get; set; } = "";

        [JsonPropertyName("unit")]
        public string Unit { get; set; } = "";

        [JsonPropertyName("group_name")]
        public string GroupName { get; set; } = "";

        [JsonPropertyName("category_name")]
        public string CategoryName { get; set; } = "";

        [JsonPropertyName("planned_quantity")]
        public decimal PlannedQuantity { get; set; }

        [JsonPropertyName("planned_price")]
        public decimal PlannedPrice { get; set; }

        [JsonPropertyName("completed_quantity")]
        public decimal CompletedQuantity { get; set; }

        [JsonPropertyName("variance_basis_cost")]
        public decimal VarianceBasisCost { get; set; }

        [JsonPropertyName("is_variance_finalized")]
        public bool IsVarianceFinalized { get; set; }

        [JsonPropertyName("is_out_of_estimate")]
        public bool IsOutOfEstimate { get; set; }

        [JsonPropertyName("ordered_execution_percent")]
        public decimal OrderedExecutionPercent { get; set; }

        /// <summary>
        /// RiskLevel is a free string rather than an enum, so any value the server sends is
        /// accepted; RiskLabel is kept next to it as separate text.
        /// </summary>
        [JsonPropertyName("risk_level")]
        public string RiskLevel { get; set; } = "";

        [JsonPropertyName("risk_label")]
        public string RiskLabel { get; set; } = "";
    }
}
