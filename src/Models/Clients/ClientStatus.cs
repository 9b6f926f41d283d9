using System.Text.Json.Serialization;
using IxneNia.Converters;

namespace IxneNia.Models.Clients;

/// <summary>
/// Статус относительно текущего пользователя. Сервер вычисляет: active — если есть хотя бы один активный объект или смета, иначе archived.
/// JSON конвертер обрабатывает числа, строки и null для обратной совместимости.
/// </summary>
[JsonConverter(typeof(ClientStatusJsonConverter))]
public enum ClientStatus
{
    /// <summary>Активный клиент</summary>
    [JsonPropertyName("active")]
    Активный = 0,
    
    /// <summary>Закрытый клиент (объект/смета статуса 3 или 4)</summary>
    [JsonPropertyName("archived")]
    Закрытый = 1
}
