/*
 * Diff payload carrying the pending-changes flag, the status as plain text rather than the
 * EstimateStatus enum used by Estimate, a list of items and a summary.
 */
namespace IxneNia.Models.Estimates
{
    using System.Text.Json.Serialization;

    public class EstimateDiffResponse
    {
        [JsonPropertyName("has_pending_changes")]
        public bool HasPendingChanges { get; set; }

        [JsonPropertyName("status")]
        public string Status { get; set; } = "";

        [JsonPropertyName("items")]
        public List<EstimateItem> Items { get; set; } = new();

        [JsonPropertyName("summary")]
        public DiffSummary Summary { get; set; } = new();
    }
}
