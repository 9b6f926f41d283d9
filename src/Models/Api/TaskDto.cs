/*
 * Defines the task shapes exchanged with the API. TaskDto is the read shape and binds display keys
 * such as priority_name, status_name and section_name, plus colors and names of related records.
 * TaskCreateDto is the write shape and binds the matching *_value keys and plain IDs instead.
 * TaskUpdateDto inherits it unchanged, so updates send the same fields as creation.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class TaskDto
    {
        /// <summary>
        /// Backing field for PerformerName, which lets the getter substitute placeholder text
        /// without losing the null that was received.
        /// </summary>
        private string? _performerName;

        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        [JsonPropertyName("number")]
        public int Number { get; set; }

        [JsonPropertyName("task_type")]
        public string? TaskType { get; set; }

        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("client_name")]
        public string? ClientName { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("object_name")]
        public string? ObjectName { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// Priority and Status read the human-readable *_name keys, not the values that
        /// TaskCreateDto sends.
        /// </summary>
        [JsonPropertyName("priority_name")]
        public string Priority { get; set; }

        [JsonPropertyName("status_name")]
        public string Status { get; set; }

        [JsonPropertyName("section_name")]
        public string? Section { get; set; }

        [JsonPropertyName("status_color")]
        public string? StatusColor { get; set; }

        [JsonPropertyName("priority_color")]
        public string? PriorityColor { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("due_date")]
        public DateTime? DueDate { get; set; }

        [JsonPropertyName("performer")]
        public Guid? PerformerId { get; set; }

        [JsonPropertyName("performer_name")]
        public string PerformerName
        {
            // A null or blank name reads as a fixed "not assigned" text. Serialization also goes
            // through this getter, so a task without a performer is written out with that text
            // rather than null.
            get => !string.IsNullOrWhiteSpace(_performerName) ? _performerName : "Не назначен";
            set => _performerName = value;
        }

        [JsonPropertyName("creator_id")]
        public Guid? CreatorId { get; set; }

        /// <summary>
        /// CreatorName binds to reporter_name, while CreatorId uses creator_id.
        /// </summary>
        [JsonPropertyName("reporter_name")]
        public string? CreatorName { get; set; }
    }

    public class TaskCreateDto
    {
        [JsonPropertyName("task_type")]
        public string TaskType { get; set; }

        [JsonPropertyName("client")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("construction_object")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; }

        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>
        /// On the write side, Priority, Status and Section bind to the *_value keys.
        /// </summary>
        [JsonPropertyName("priority_value")]
        public string? Priority { get; set; }

        [JsonPropertyName("status_value")]
        public string? Status { get; set; }

        [JsonPropertyName("section_value")]
        public string? Section { get; set; }

        /// <summary>
        /// DueDate is a string here, unlike the DateTime? in TaskDto, so the caller decides the
        /// date format that is sent.
        /// </summary>
        [JsonPropertyName("due_date")]
        public string? DueDate { get; set; }

        [JsonPropertyName("performer")]
        public Guid? Performer { get; set; }
    }

    public class TaskUpdateDto : TaskCreateDto
    {
    }
}
