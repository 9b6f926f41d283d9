/*
 * Summarizes the estimate the calculator created: its id, title, number of lines and total cost.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates;

/// <summary>
/// The estimate that the calculator created.
/// </summary>
public class EstimateCalculationResponse
{
    /// <summary>
    /// The id can be passed with a company id to ApiClient.GetEstimateAsync to load the full
    /// estimate.
    /// </summary>
    [JsonPropertyName("estimate_id")]
    public Guid EstimateId { get; set; }

    [JsonPropertyName("title")]
    public string Title { get; set; } = "";

    [JsonPropertyName("items_count")]
    public int ItemsCount { get; set; }

    [JsonPropertyName("total_cost")]
    public decimal TotalCost { get; set; }
}
