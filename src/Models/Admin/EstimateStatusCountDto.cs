using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Число смет в одном статусе
    /// </summary>
    public class EstimateStatusCountDto
    {
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        [JsonPropertyName("count")]
        public int Count { get; set; }
    }
}
