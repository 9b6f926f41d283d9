/*
 * Describes a file attached to an estimate and derives a display name for lists from the stored
 * name or the file URL.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class EstimateDocument
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("estimate")]
        public Guid EstimateId { get; set; }

        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; } = "";

        [JsonPropertyName("file")]
        public string FileUrl { get; set; } = "";

        [JsonPropertyName("file_name")]
        public string FileName { get; set; } = "";

        public string DisplayName => !string.IsNullOrEmpty(FileName)
            ? FileName
            : (string.IsNullOrEmpty(FileUrl) ? "Документ" : System.IO.Path.GetFileName(new Uri(FileUrl).LocalPath));

        [JsonPropertyName("uploaded_at")]
        public DateTime UploadedAt { get; set; }
    }
}
