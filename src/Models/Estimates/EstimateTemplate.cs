/*
 * JSON model of a saved estimate template that converts to and from the Estimate editor model. Its
 * cost properties prefer live sums over Items and fall back to the stored values from the server.
 * FinalTotalCost is built on top of them. ToEstimateEditorModel and FromEstimate copy the same
 * header fields and the Items list in opposite directions and keep the Id.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates;

public class EstimateTemplate
{
    /// <summary>
    /// A new template gets a fresh id; FromEstimate replaces it with the estimate's id.
    /// </summary>
    [JsonPropertyName("id")]
    public Guid Id { get; set; } = Guid.NewGuid();

    [JsonPropertyName("company")]
    public Guid CompanyId { get; set; }

    [JsonPropertyName("category")]
    public Guid? CategoryId { get; set; }
    
    [JsonPropertyName("category_name")]
    public string? CategoryName { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; } = "";

    [JsonPropertyName("items_count")]
    public int ItemsCount { get; set; }

    [JsonPropertyName("estimate_markup_percent")]
    public decimal EstimateMarkupPercent { get; set; }

    [JsonPropertyName("base_cost")]
    public decimal BaseCostValue { get; set; }

    /// <summary>
    /// Items defaults to an empty list, so the fallback applies only when the JSON sets items to
    /// null. An empty list sums to zero.
    /// </summary>
    [JsonIgnore]
    public decimal BaseCost => Items?.Sum(x => x.Cost) ?? BaseCostValue;

    [JsonPropertyName("cost_without_estimate_markup")]
    public decimal CostWithoutEstimateMarkupValue { get; set; }

    [JsonIgnore]
    public decimal CostWithoutEstimateMarkup => Items?.Sum(x => x.TotalCost) ?? CostWithoutEstimateMarkupValue;

    [JsonPropertyName("total_cost")]
    public decimal TotalCostValue { get; set; }

    /// <summary>
    /// CostWithoutEstimateMarkup with EstimateMarkupPercent applied. Unlike the two sums above, an
    /// empty list falls back to TotalCostValue here.
    /// </summary>
    [JsonIgnore]
    public decimal TotalCost => (Items is { Count: > 0 }) ? CostWithoutEstimateMarkup * (1 + EstimateMarkupPercent / 100m) : TotalCostValue;

    [JsonPropertyName("unforeseen_expenses_percent")]
    public decimal UnforeseenExpensesPercent { get; set; }

    [JsonPropertyName("unforeseen_expenses_amount")]
    public decimal UnforeseenExpensesAmount { get; set; }

    [JsonPropertyName("discount_percent")]
    public decimal DiscountPercent { get; set; }

    [JsonPropertyName("discount_amount")]
    public decimal DiscountAmount { get; set; }

    /// <summary>
    /// Uses the stored amounts, not the percentages. For example, items totalling 1000 with a 5
    /// percent estimate markup give 1050; adding 50 unforeseen and subtracting 100 discount gives
    /// 1000.
    /// </summary>
    [JsonIgnore]
    public decimal FinalTotalCost => TotalCost + UnforeseenExpensesAmount - DiscountAmount;

    [JsonPropertyName("items")]
    public List<EstimateItem> Items { get; set; } = new();

    /// <summary>
    /// Produces an Estimate with status Черновик. CategoryId and CategoryName are not carried over.
    /// The stored TotalCostValue is passed across rather than the computed total.
    /// </summary>
    public Estimate ToEstimateEditorModel()
    {
        return new Estimate
        {
            Id = this.Id,                              
            CompanyId = this.CompanyId,
            Title = this.Title,
            Status = EstimateStatus.Черновик,
            EstimateMarkupPercent = this.EstimateMarkupPercent,
            UnforeseenExpensesPercent = this.UnforeseenExpensesPercent,
            UnforeseenExpensesAmount = this.UnforeseenExpensesAmount,
            DiscountPercent = this.DiscountPercent,
            DiscountAmount = this.DiscountAmount,
            ItemsCount = this.ItemsCount,
            TotalCostValue = this.TotalCostValue,
            Items = this.Items ?? new List<EstimateItem>()
        };
    }

    /// <summary>
    /// The category comes from the caller. CategoryName, BaseCostValue and
    /// CostWithoutEstimateMarkupValue stay at their defaults, so the template's costs rely on the
    /// Items sums.
    /// </summary>
    public static EstimateTemplate FromEstimate(Estimate estimate, Guid? categoryId)
    {
        return new EstimateTemplate
        {
            Id = estimate.Id,
            CompanyId = estimate.CompanyId,
            CategoryId = categoryId,

            Title = estimate.Title,
            EstimateMarkupPercent = estimate.EstimateMarkupPercent,
            UnforeseenExpensesPercent = estimate.UnforeseenExpensesPercent,
            UnforeseenExpensesAmount = estimate.UnforeseenExpensesAmount,
            DiscountPercent = estimate.DiscountPercent,
            DiscountAmount = estimate.DiscountAmount,
            ItemsCount = estimate.ItemsCount,
            TotalCostValue = estimate.TotalCostValue,
            Items = estimate.Items ?? new List<EstimateItem>()
        };
    }
}
