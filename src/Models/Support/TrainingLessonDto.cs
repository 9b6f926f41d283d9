/*
 * Maps one training lesson from JSON with snake_case keys. Its string fields start empty, so an
 * omitted key leaves no null.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Support
{
    public class TrainingLessonDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("sort_order")]
        public int SortOrder { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [JsonPropertyName("description")]
        public string Description { get; set; } = "";

        [JsonPropertyName("video_url")]
        public string VideoUrl { get; set; } = "";
    }
}
