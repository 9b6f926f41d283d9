using System.Text.Json.Serialization;
namespace IxneNia.Models.Accounting;

/// <summary>
/// Serialized as the member names. Renaming a member or reordering the list changes stored values.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FundRequestStatus
{
    [JsonPropertyName("Draft")] Draft,       // Новая
    [JsonPropertyName("Submitted")] Submitted,   // Подана
    [JsonPropertyName("Approved")] Approved,    // Одобрена (финалит заявку)
    [JsonPropertyName("Rejected")] Rejected,    // Отклонена
    [JsonPropertyName("ForRevision")] ForRevision,// На доработку
    [JsonPropertyName("DeferredPayment")] DeferredPayment, // Отложенный платеж
    [JsonPropertyName("Paid")] Paid,        // Оплачена
    [JsonPropertyName("PartiallyPaid")] PartiallyPaid // Частично оплачена (если сумму снизили)
}
