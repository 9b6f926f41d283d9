/*
 * JSON model of one estimate line, holding the totals stored on the server, locally recomputed
 * costs and a record of edited fields. ChangedFields maps a field name to its earlier value.
 * HasChanges, IsFieldChanged and GetOriginalValue read that map, with JSON values normalized
 * through ChangedFieldValue. Clone gives an independent change record for editing.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Converters;
using IxneNia.Models.Datebase;

namespace IxneNia.Models.Estimates;

public class EstimateItem
{
    /// <summary>
    /// A Guid.Empty id is left out when writing. SafeGuidConverter turns a missing-format or
    /// malformed id into Guid.Empty on read.
    /// </summary>
    [JsonPropertyName("id")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    [JsonConverter(typeof(SafeGuidConverter))]
    public Guid Id { get; set; }

    [JsonPropertyName("company")]
    public Guid CompanyId { get; set; }

    [JsonPropertyName("estimate")]
    public Guid EstimateId { get; set; }

    [JsonIgnore]
    public Estimate? Estimate { get; set; }
    [JsonPropertyName("work_item")]
    public Guid? WorkItemId { get; set; }
    [JsonIgnore]
    public WorkItem? WorkItem { get; set; }

    [JsonPropertyName("markup_percent")]
    public decimal MarkupPercent { get; set; }
    [JsonPropertyName("category_markup_percent")]
    public decimal CategoryMarkupPercent { get; set; }
    [JsonPropertyName("group_markup_percent")]
    public decimal GroupMarkupPercent { get; set; }

    [JsonPropertyName("resource_type")]
    public string ResourceType { get; set; } = "";

    [JsonPropertyName("group_name")]
    public string GroupName { get; set; } = "Без группы";

    [JsonPropertyName("category_name")]
    public string CategoryName { get; set; } = "Без вида работ";

    [JsonPropertyName("stage_name")]
    public string StageName { get; set; } = "";

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("unit")]
    public string Unit { get; set; }

    [JsonPropertyName("quantity")]
    public decimal Quantity { get; set; }

    [JsonPropertyName("price")]
    public decimal Price { get; set; }

    /// <summary>
    /// CostValue and TotalCostValue hold the values as read from JSON. Cost and TotalCost below are
    /// recomputed locally and can differ from them.
    /// </summary>
    [JsonPropertyName("cost")]
    public decimal CostValue { get; set; }

    [JsonIgnore]
    public decimal Cost => Quantity * Price;

    [JsonPropertyName("total_cost")]
    public decimal TotalCostValue { get; set; }

    /// <summary>
    /// Only MarkupPercent is applied. For example, quantity 2 at price 150 costs 300, and a 10
    /// percent markup makes that 330.
    /// </summary>
    [JsonIgnore]
    public decimal TotalCost => Cost * (1 + MarkupPercent / 100m);

    [JsonPropertyName("change_state")]
    [JsonConverter(typeof(ItemChangeStateJsonConverter))]
    public ItemChangeState ChangeState { get; set; }

    [JsonPropertyName("is_deleted")]
    public bool IsDeleted { get; set; } = false;

    [JsonPropertyName("changed_fields")]
    public Dictionary<string, object?>? ChangedFields { get; set; }

    /// <summary>
    /// Setting false clears the change record. Setting true does nothing, since changes exist only
    /// as ChangedFields entries.
    /// </summary>
    [JsonIgnore]
    public bool HasChanges
    {
        get => ChangedFields != null && ChangedFields.Count > 0;
        set { if (!value) ChangedFields = null; }
    }


    /// <summary>
    /// MemberwiseClone shares references such as Estimate and WorkItem. ChangedFields is copied
    /// separately so that edits to the clone's record leave the original's record unchanged.
    /// </summary>
    public EstimateItem Clone()
    {
        var clone = (EstimateItem)this.MemberwiseClone();
        if (ChangedFields != null)
            clone.ChangedFields = new Dictionary<string, object?>(ChangedFields);
        return clone;
    }

    public bool IsFieldChanged(string fieldName) => ChangedFields?.ContainsKey(fieldName) == true;

    /// <summary>
    /// Returns default when no entry exists. A value already of type T is returned as it is;
    /// anything else goes through Convert.ChangeType, and a failed conversion also yields default.
    /// For example, a stored decimal 3 requested as int gives 3.
    /// </summary>
    public T? GetOriginalValue<T>(string fieldName)
    {
        if (ChangedFields == null || !ChangedFields.TryGetValue(fieldName, out var value))
            return default;

        // Values read by the serializer arrive as JsonElement; they are taken as the client's
        // parsers take them.
        if (value is JsonElement element)
            value = ChangedFieldValue(element);

        if (value is T typedValue) return typedValue;

        try { return (T)Convert.ChangeType(value, typeof(T)); }
        catch { return default; }
    }

    /// <summary>
    /// A changed field's JSON value as ChangedFields keeps it: a string, a decimal or a boolean;
    /// null for anything else.
    /// </summary>
    internal static object? ChangedFieldValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.Number => value.GetDecimal(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        _ => null
    };

    private class SafeGuidConverter : JsonConverter<Guid>
    {
        /// <summary>
        /// Non-string tokens and unparsable strings both read as Guid.Empty instead of throwing.
        /// </summary>
        public override Guid Read(ref System.Text.Json.Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String && Guid.TryParse(reader.GetString(), out var guid))
                return guid;
            return Guid.Empty;
        }

        public override void Write(System.Text.Json.Utf8JsonWriter writer, Guid value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
