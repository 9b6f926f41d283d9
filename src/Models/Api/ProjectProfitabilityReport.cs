/*
 * Carries income, expense and profit for one estimate, together with its client and site names.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Income, expense and profit of one estimate (project).
/// </summary>
public class ProjectProfitabilityReport
{
    [JsonPropertyName("estimate_id")]
    public Guid EstimateId { get; set; }

    [JsonPropertyName("estimate_title")]
    public string EstimateTitle { get; set; } = "";

    [JsonPropertyName("client_name")]
    public string ClientName { get; set; } = "";

    [JsonPropertyName("construction_object_name")]
    public string ConstructionObjectName { get; set; } = "";

    [JsonPropertyName("income")]
    public decimal Income { get; set; }

    [JsonPropertyName("expense")]
    public decimal Expense { get; set; }

    /// <summary>
    /// Profit is read as the server sends it. Nothing here checks that it equals Income minus
    /// Expense.
    /// </summary>
    [JsonPropertyName("profit")]
    public decimal Profit { get; set; }

    /// <summary>
    /// MarginPercent is also taken as sent, not computed in this type.
    /// </summary>
    [JsonPropertyName("margin_percent")]
    public decimal MarginPercent { get; set; }
}
