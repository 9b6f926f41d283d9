using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Owner's report over projects: company totals and one row per client, site or estimate.
/// </summary>
public class OwnerProjectReport
{
    [JsonPropertyName("summary")]
    public OwnerProjectReportSummary Summary { get; set; } = new();

    [JsonPropertyName("rows")]
    public List<OwnerProjectReportRow> Rows { get; set; } = new();
}
