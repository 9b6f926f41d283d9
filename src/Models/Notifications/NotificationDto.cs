/*
 * Notification item for display. Its fields arrive from JSON, and the computed properties turn the
 * optional sender, client, object and estimate names into ready-made display lines. Only IsRead
 * raises PropertyChanged, together with IsUnread, so toggling the read state refreshes both
 * bindings; the other properties raise nothing when set.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Notifications
{
    /// <summary>
    /// Модель уведомления для отображения
    /// </summary>
    public class NotificationDto : INotifyPropertyChanged
    {
        [JsonPropertyName("id")]
        public string Id { get; set; } = string.Empty;

        [JsonPropertyName("title")]
        public string Title { get; set; } = string.Empty;

        [JsonPropertyName("body")]
        public string Body { get; set; } = string.Empty;

        private bool _isRead;

        [JsonPropertyName("is_read")]
        public bool IsRead
        {
            get => _isRead;
            set
            {
                // Setting the same value returns early and raises nothing.
                if (_isRead == value) return;
                _isRead = value;
                OnPropertyChanged();
                // IsUnread is derived from IsRead and has no setter, so its change is announced
                // here.
                OnPropertyChanged(nameof(IsUnread));
            }
        }

        /// <summary>
        /// Get-only and not marked JsonIgnore, so it is written when serializing and skipped when
        /// reading; the same holds for the other computed properties.
        /// </summary>
        public bool IsUnread => !IsRead;

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("sender_name")]
        public string? SenderName { get; set; }

        [JsonPropertyName("client_name")]
        public string? ClientName { get; set; }

        [JsonPropertyName("object_name")]
        public string? ObjectName { get; set; }

        [JsonPropertyName("estimate_name")]
        public string? EstimateName { get; set; }

        /// <summary>
        /// True exactly when HasActorInfo or HasContextInfo is true; whitespace-only names count as
        /// absent.
        /// </summary>
        public bool HasExtraInfo =>
            !string.IsNullOrWhiteSpace(SenderName) ||
            !string.IsNullOrWhiteSpace(ClientName) ||
            !string.IsNullOrWhiteSpace(ObjectName) ||
            !string.IsNullOrWhiteSpace(EstimateName);

        public bool HasActorInfo => !string.IsNullOrWhiteSpace(SenderName);

        /// <summary>
        /// Empty string when there is no sender name, so a bound line shows nothing.
        /// </summary>
        public string ActorLine => HasActorInfo
            ? $"Инициатор: {SenderName}"
            : string.Empty;

        public bool HasContextInfo =>
            !string.IsNullOrWhiteSpace(ClientName) ||
            !string.IsNullOrWhiteSpace(ObjectName) ||
            !string.IsNullOrWhiteSpace(EstimateName);

        /// <summary>
        /// Joins only the non-blank parts, in fixed order: client, object, estimate. With
        /// ClientName "A" and EstimateName "B" it returns "Клиент: A  •  Смета: B"; with none set,
        /// an empty string.
        /// </summary>
        public string ContextLine
        {
            get
            {
                var parts = new List<string>();

                if (!string.IsNullOrWhiteSpace(ClientName))
                    parts.Add($"Клиент: {ClientName}");

                if (!string.IsNullOrWhiteSpace(ObjectName))
                    parts.Add($"Объект: {ObjectName}");

                if (!string.IsNullOrWhiteSpace(EstimateName))
                    parts.Add($"Смета: {EstimateName}");

                return string.Join("  •  ", parts);
            }
        }

        [JsonPropertyName("object_type")]
        public string ObjectType { get; set; } = string.Empty;

        [JsonPropertyName("object_id")]
        public string ObjectId { get; set; } = string.Empty;

        [JsonPropertyName("event_code")]
        public string EventCode { get; set; } = string.Empty;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies "IsRead" when it is called from that setter without an
        /// argument.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Модель счётчика непрочитанных
    /// </summary>
    public class UnreadCountDto
    {
        /// <summary>
        /// Number of unread notifications, as sent under the "count" key.
        /// </summary>
        [JsonPropertyName("count")]
        public int Count { get; set; }
    }
}
