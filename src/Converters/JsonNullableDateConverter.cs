/*
 * Nullable counterpart of the date-only converter: it maps JSON null and blank strings to null and
 * writes null for a missing value.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNia.Converters;

/// <summary>
/// JSON-конвертер для Nullable&lt;DateTime&gt; в формате yyyy-MM-dd
/// </summary>
public class JsonNullableDateConverter : JsonConverter<DateTime?>
{
    private const string DateFormat = "yyyy-MM-dd";

    public override DateTime? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.Null)
        {
            return null;
        }
        
        if (reader.TokenType == JsonTokenType.String)
        {
            string? dateString = reader.GetString();
            // An empty or whitespace string counts as no date instead of raising a parse error.
            if (string.IsNullOrWhiteSpace(dateString)) return null;
            // The invariant exact format is tried first, so server dates do not depend on locale.
            if (DateTime.TryParseExact(dateString, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }

            // Попытка парсинга в других форматах
            if (DateTime.TryParse(dateString, out DateTime parsedResult))
            {
                // This fallback parses in the current culture, so the result depends on device
                // settings.
                return parsedResult;
            }
        }
        
        // Non-null, non-string tokens and unparsable text end here. The built-in reader can throw
        // on them.
        return reader.GetDateTime();
    }

    public override void Write(Utf8JsonWriter writer, DateTime? value, JsonSerializerOptions options)
    {
        if (value.HasValue)
        {
            // Only the date part is written; the time is lost.
            writer.WriteStringValue(value.Value.ToString(DateFormat, CultureInfo.InvariantCulture));
        }
        else
        {
            writer.WriteNullValue();
        }
    }
}
