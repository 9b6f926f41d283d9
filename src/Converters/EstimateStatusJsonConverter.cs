/*
 * Converts estimate statuses to and from the server's snake_case string codes. On read it also
 * accepts integers, and on write it always emits a string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Models.Estimates;

namespace IxneNia.Converters;

public class EstimateStatusJsonConverter : JsonConverter<EstimateStatus>
{
    public override EstimateStatus Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            string? str = reader.GetString();
            // Unknown strings and a JSON null string both fall back to Черновик instead of
            // failing.
            return str switch
            {
                "draft" => EstimateStatus.Черновик,
                "active" => EstimateStatus.ВРаботе,
                "in_work_pending" => EstimateStatus.НаПодтверждении,
                "needs_revision" => EstimateStatus.НаДоработку,
                "completed" => EstimateStatus.Завершенная,
                "archived" => EstimateStatus.НеАктуальная,
                _ => EstimateStatus.Черновик
            };
        }
        else if (reader.TokenType == JsonTokenType.Number)
        {
            // The integer is cast straight to the enum value, not matched against the string
            // table, so 2 reads as Завершенная. Numbers outside 0–5 pass through as undefined enum
            // values.
            return (EstimateStatus)reader.GetInt32();
        }
        return EstimateStatus.Черновик;
    }

    public override void Write(Utf8JsonWriter writer, EstimateStatus value, JsonSerializerOptions options)
    {
        // Any value without a case, such as one cast from an out-of-range number, is written as
        // "draft".
        string str = value switch
        {
            EstimateStatus.Черновик => "draft",
            EstimateStatus.ВРаботе => "active",
            EstimateStatus.НаПодтверждении => "in_work_pending",
            EstimateStatus.НаДоработку => "needs_revision",
            EstimateStatus.Завершенная => "completed",
            EstimateStatus.НеАктуальная => "archived",
            _ => "draft"
        };
        writer.WriteStringValue(str);
    }
}
