/*
 * Client history feed read from JSON: a list of events plus a separate list of event-type strings.
 * Each event carries display text, several participant names and optional links to a client,
 * construction object, estimate, fund request or bill. Those links are nullable Guids, so a
 * missing link reads as null. String fields default to empty when their key is absent.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.History
{
    public class ClientHistoryResponse
    {
        [JsonPropertyName("events")]
        public List<ClientHistoryEvent> Events { get; set; } = new();

        /// <summary>
        /// Delivered apart from Events; nothing in this class ties it to the EventType values of
        /// the events.
        /// </summary>
        [JsonPropertyName("event_types")]
        public List<string> EventTypes { get; set; } = new();
    }

    public class ClientHistoryEvent
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("event_type")]
        public string EventType { get; set; } = string.Empty;

        [JsonPropertyName("occurred_at")]
        public DateTime OccurredAt { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; } = string.Empty;

        [JsonPropertyName("description")]
        public string Description { get; set; } = string.Empty;

        [JsonPropertyName("actor_name")]
        public string ActorName { get; set; } = string.Empty;

        [JsonPropertyName("initiator_name")]
        public string InitiatorName { get; set; } = string.Empty;

        [JsonPropertyName("performer_name")]
        public string PerformerName { get; set; } = string.Empty;

        [JsonPropertyName("approver_name")]
        public string ApproverName { get; set; } = string.Empty;

        /// <summary>
        /// Ready-made display text sent next to OccurredAt; it is not derived from OccurredAt here.
        /// </summary>
        [JsonPropertyName("time_label")]
        public string TimeLabel { get; set; } = string.Empty;

        [JsonPropertyName("client_id")]
        public Guid? ClientId { get; set; }

        [JsonPropertyName("client_name")]
        public string ClientName { get; set; } = string.Empty;

        [JsonPropertyName("construction_object_id")]
        public Guid? ConstructionObjectId { get; set; }

        [JsonPropertyName("construction_object_name")]
        public string ConstructionObjectName { get; set; } = string.Empty;

        [JsonPropertyName("estimate_id")]
        public Guid? EstimateId { get; set; }

        [JsonPropertyName("estimate_title")]
        public string EstimateTitle { get; set; } = string.Empty;

        [JsonPropertyName("fund_request_id")]
        public Guid? FundRequestId { get; set; }

        [JsonPropertyName("fund_request_bill_id")]
        public Guid? FundRequestBillId { get; set; }

        /// <summary>
        /// Nullable, so an event without a sum stays null instead of reading as 0.
        /// </summary>
        [JsonPropertyName("amount")]
        public decimal? Amount { get; set; }

        /// <summary>
        /// Kept as strings, unlike the typed id properties above, so any target kind can be
        /// carried.
        /// </summary>
        [JsonPropertyName("target_type")]
        public string TargetType { get; set; } = string.Empty;

        [JsonPropertyName("target_id")]
        public string TargetId { get; set; } = string.Empty;

        [JsonPropertyName("icon")]
        public string Icon { get; set; } = string.Empty;

        /// <summary>
        /// Hex color used when the JSON omits the key.
        /// </summary>
        [JsonPropertyName("color")]
        public string Color { get; set; } = "#2f80ed";

        [JsonPropertyName("can_open")]
        public bool CanOpen { get; set; }
    }
}
