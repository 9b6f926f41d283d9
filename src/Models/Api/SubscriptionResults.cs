using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Состояние подписки компании.
/// </summary>
public class SubscriptionStatusResponse : SubscriptionDto
{
    [JsonPropertyName("has_active_subscription")]
    public bool HasActiveSubscription { get; set; }
}

/// <summary>
/// Ответ на отмену подписки с её новым состоянием.
/// </summary>
public class CancelSubscriptionResult : BaseApiResponse
{
    [JsonPropertyName("subscription")]
    public SubscriptionDetailsDto? Subscription { get; set; }
}
