using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Фильтры и страница журнала аудита; они уходят в строку запроса, пустые не отправляются.
/// Без CompanyId берётся текущая компания клиента.
/// </summary>
public class AuditLogQuery
{
    public Guid? CompanyId { get; set; }
    public string? Section { get; set; }
    public string? Action { get; set; }
    public Guid? UserId { get; set; }
    public DateTime? DateFrom { get; set; }
    public DateTime? DateTo { get; set; }
    public int? Offset { get; set; }
    public int? Limit { get; set; }
}

/// <summary>
/// Раздел журнала аудита для фильтра: код и название.
/// </summary>
public class AuditSectionOption
{
    [JsonPropertyName("value")]
    public string Value { get; set; } = "";

    [JsonPropertyName("label")]
    public string Label { get; set; } = "";
}
