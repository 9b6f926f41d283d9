/*
 * Describes one bill inside a fund request as the server sends it, and reads its estimate item
 * list from either of two JSON shapes. The serializer fills the bill from snake_case keys. For
 * estimate_item_ids it hands the array to FundRequestBillItemsJsonConverter, which turns both
 * plain id strings and item objects into FundRequestBillItemDto entries. Writing goes back through
 * the same converter but always produces the object form.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Reference fields come as an id and a name: the unsuffixed keys (counterparty, client,
/// construction_object, estimate) hold the Guid and the *_name keys hold display text.
/// FundRequestBillCreateDto uses client_id-style keys instead.
/// </summary>
public class FundRequestBill
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("request_id")]
    public Guid RequestId { get; set; }

    [JsonPropertyName("client_name")]
    public string? ClientName { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("construction_object_name")]
    public string? ConstructionObjectName { get; set; }

    [JsonPropertyName("estimate_title")]
    public string? EstimateTitle { get; set; }

    [JsonPropertyName("counterparty_name")]
    public string? CounterpartyName { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("discount_percent")]
    public decimal? DiscountPercent { get; set; }

    [JsonPropertyName("billing_percent")]
    public decimal? BillingPercent { get; set; }

    [JsonPropertyName("payment_method")]
    public PaymentMethod PaymentMethod { get; set; }

    [JsonPropertyName("is_operational")]
    public bool IsOperational { get; set; }

    [JsonPropertyName("operational_cashbox")]
    public string? OperationalCashbox { get; set; }

    [JsonPropertyName("counterparty")]
    public Guid? CounterpartyId { get; set; }

    [JsonPropertyName("client")]
    public Guid? ClientId { get; set; }

    [JsonPropertyName("construction_object")]
    public Guid? ConstructionObjectId { get; set; }

    [JsonPropertyName("estimate")]
    public Guid? EstimateId { get; set; }
    
    /// <summary>
    /// PaidAmount and ReservedAmount are not nullable, so a response that omits them leaves 0.
    /// </summary>
    [JsonPropertyName("paid_amount")]
    public decimal PaidAmount { get; set; }

    [JsonPropertyName("reserved_amount")]
    public decimal ReservedAmount { get; set; }

    [JsonPropertyName("paid_at")]
    public DateTime? PaidAt { get; set; }
    
    [JsonPropertyName("deferred_payment_date")]
    public DateTime? DeferredPaymentDate { get; set; }

    [JsonPropertyName("paid_comment")]
    public string? PaidComment { get; set; }

    // UI helper
    public bool IsPaid => PaidAt != null && PaidAmount > 0m;
    
    
    [JsonPropertyName("status")]
    public FundRequestStatus Status { get; set; }

    [JsonPropertyName("reject_comment")]
    public string? RejectComment { get; set; }
    
    
    // Allocation (bill_items)
    [JsonPropertyName("estimate_item_ids")]
    [JsonConverter(typeof(FundRequestBillItemsJsonConverter))]
    public List<FundRequestBillItemDto> EstimateItems { get; set; } = new();

    // Documents
    [JsonPropertyName("documents")]
    public List<FundRequestDocument> Documents { get; set; } = new();

    [JsonPropertyName("expenses")]
    public List<Expense> Expenses { get; set; } = new();
}

public class FundRequestBillItemsJsonConverter : JsonConverter<List<FundRequestBillItemDto>>
{
    /// <summary>
    /// Walks the array token by token. Example: ["&lt;guid&gt;", {"estimate_item_id":
    /// "&lt;guid&gt;", "amount": 150}] yields two items, the first with Amount 0 and the second
    /// with Amount 150.
    /// </summary>
    public override List<FundRequestBillItemDto> Read(
        ref Utf8JsonReader reader,
        Type typeToConvert,
        JsonSerializerOptions options)
    {
        // Any non-array token throws JsonException. A JSON null never reaches Read: the serializer
        // handles it and leaves the list null.
        if (reader.TokenType != JsonTokenType.StartArray)
            throw new JsonException("Expected array for estimate_item_ids");

        var list = new List<FundRequestBillItemDto>();

        // Number, boolean and null elements match neither branch below and are passed over.
        while (reader.Read())
        {
            if (reader.TokenType == JsonTokenType.EndArray)
                return list;

            // Формат 1: ["UUID1", "UUID2", ...]
            if (reader.TokenType == JsonTokenType.String)
            {
                var s = reader.GetString();
                // Strings that are not valid Guids are dropped without error, so the list can be
                // shorter than the array.
                if (Guid.TryParse(s, out var id))
                {
                    list.Add(new FundRequestBillItemDto
                    {
                        EstimateItemId = id,
                        Amount = 0m
                    });
                }
                continue;
            }

            // Формат 2: [{estimate_item_id, amount}, ...]
            if (reader.TokenType == JsonTokenType.StartObject)
            {
                // Deserializing from the reader consumes the whole object and leaves the reader on
                // its EndObject, so the next Read moves to the following element.
                var dto = JsonSerializer.Deserialize<FundRequestBillItemDto>(ref reader, options);
                if (dto != null)
                    list.Add(dto);

                continue;
            }
        }

        // Reached only if the reader runs out of tokens before the closing bracket; the items
        // collected so far are returned.
        return list;
    }

    /// <summary>
    /// The converter is attached by attribute on the property and is not registered in options, so
    /// this call uses default list handling and does not recurse. The output is always the object
    /// form.
    /// </summary>
    public override void Write(
        Utf8JsonWriter writer,
        List<FundRequestBillItemDto>? value,
        JsonSerializerOptions options)
    {
        // Обычный JSON для объектного формата
        JsonSerializer.Serialize(writer, value, options);
    }
}
