/*
 * Converts ClientStatus to and from JSON. Read accepts a number, a string code or anything else,
 * while Write always emits a string code through ToCode, so a status that arrives as a number goes
 * back out as a code.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Models.Clients;

namespace IxneNia.Converters;

/// <summary>
/// Reads numbers, the codes "active"/"archived" and null (as Активный); writes the code.
/// </summary>
public class ClientStatusJsonConverter : JsonConverter<ClientStatus>
{
    /// <summary>
    /// A number is cast to the enum as it is. Only the string "archived" gives Закрытый. Any other
    /// string, including "active", an unknown code or null, gives Активный.
    /// </summary>
    public override ClientStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        => reader.TokenType switch
        {
            JsonTokenType.Number => (ClientStatus)reader.GetInt32(),
            JsonTokenType.String when reader.GetString() == "archived" => ClientStatus.Закрытый,
            _ => ClientStatus.Активный
        };

    public override void Write(Utf8JsonWriter writer, ClientStatus value, JsonSerializerOptions options)
        => writer.WriteStringValue(ToCode(value));

    /// <summary>
    /// Only Закрытый maps to "archived". Every other value, including an undefined number that Read
    /// cast, is written as "active".
    /// </summary>
    public static string ToCode(ClientStatus value) => value == ClientStatus.Закрытый ? "archived" : "active";
}
