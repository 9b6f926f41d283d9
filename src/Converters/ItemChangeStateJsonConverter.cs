/*
 * Converts the cached-item change state to and from lowercase string codes. On read it also
 * accepts integers, and on write it always emits a string.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Models.Estimates;

namespace IxneNia.Converters;

public class ItemChangeStateJsonConverter : JsonConverter<ItemChangeState>
{
    public override ItemChangeState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType == JsonTokenType.String)
        {
            string? str = reader.GetString();
            // An unrecognised or null string is read as Unchanged, so the item is not treated as
            // pending.
            return str switch
            {
                "unchanged" => ItemChangeState.Unchanged,
                "added" => ItemChangeState.Added,
                "modified" => ItemChangeState.Modified,
                "deleted" => ItemChangeState.Deleted,
                _ => ItemChangeState.Unchanged
            };
        }
        else if (reader.TokenType == JsonTokenType.Number)
        {
            // The integer is cast directly, so 3 becomes Deleted and out-of-range numbers are not
            // rejected.
            return (ItemChangeState)reader.GetInt32();
        }
        return ItemChangeState.Unchanged;
    }

    public override void Write(Utf8JsonWriter writer, ItemChangeState value, JsonSerializerOptions options)
    {
        // Undefined enum values are written as "unchanged".
        string str = value switch
        {
            ItemChangeState.Unchanged => "unchanged",
            ItemChangeState.Added => "added",
            ItemChangeState.Modified => "modified",
            ItemChangeState.Deleted => "deleted",
            _ => "unchanged"
        };
        writer.WriteStringValue(str);
    }
}
