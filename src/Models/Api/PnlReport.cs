using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Profit and loss for a period, with totals by income and expense article.
/// </summary>
public class PnlReport
{
    [JsonPropertyName("date_from")]
    public DateTime? DateFrom { get; set; }

    [JsonPropertyName("date_to")]
    public DateTime? DateTo { get; set; }

    [JsonPropertyName("total_income")]
    public decimal TotalIncome { get; set; }

    [JsonPropertyName("total_expense")]
    public decimal TotalExpense { get; set; }

    [JsonPropertyName("profit")]
    public decimal Profit { get; set; }

    [JsonPropertyName("income_rows")]
    public List<PnlReportRow> IncomeRows { get; set; } = new();

    [JsonPropertyName("expense_rows")]
    public List<PnlReportRow> ExpenseRows { get; set; } = new();
}

/// <summary>
/// Total of one article; ArticleId is null for records without an article.
/// </summary>
public class PnlReportRow
{
    [JsonPropertyName("article")]
    public Guid? ArticleId { get; set; }

    [JsonPropertyName("article_name")]
    public string ArticleName { get; set; } = "";

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }
}
