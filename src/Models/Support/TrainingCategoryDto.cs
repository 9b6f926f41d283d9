using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Support
{
    /// <summary>
    /// Раздел обучения со своими уроками
    /// </summary>
    public class TrainingCategoryDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; } = "";

        [JsonPropertyName("lessons")]
        public List<TrainingLessonDto> Lessons { get; set; } = new();
    }
}
