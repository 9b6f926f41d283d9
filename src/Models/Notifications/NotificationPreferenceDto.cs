using System.Text.Json.Serialization;

namespace IxneNia.Models.Notifications
{
    /// <summary>
    /// Настройка уведомления: включено ли событие с данным кодом
    /// </summary>
    public class NotificationPreferenceDto
    {
        [JsonPropertyName("event_code")]
        public string EventCode { get; set; } = string.Empty;

        [JsonPropertyName("title")]
        public string Title { get; set; } = string.Empty;

        [JsonPropertyName("is_enabled")]
        public bool IsEnabled { get; set; }
    }
}
