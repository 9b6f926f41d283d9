/*
 * Serialises DateTime as a date only in yyyy-MM-dd form and reads it back leniently.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNia.Converters;

/// <summary>
/// JSON-конвертер для DateTime в формате yyyy-MM-dd
/// </summary>
public class JsonDateConverter : JsonConverter<DateTime>
{
    private const string DateFormat = "yyyy-MM-dd";

    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            string? dateString = reader.GetString();
            // Exact match in the invariant culture comes first, so the canonical format never
            // depends on the device locale.
            if (DateTime.TryParseExact(dateString, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            
            // Попытка парсинга в других форматах
            if (DateTime.TryParse(dateString, out DateTime parsedResult))
            {
                // This fallback uses the current culture, so how other text is read can vary by
                // device.
                return parsedResult;
            }
        }
        
        // Reached for non-string tokens or unparsable text. System.Text.Json's own parser may
        // throw here.
        return reader.GetDateTime();
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
    {
        // The time of day is dropped, so a round trip keeps only the date.
        writer.WriteStringValue(value.ToString(DateFormat, CultureInfo.InvariantCulture));
    }
}
