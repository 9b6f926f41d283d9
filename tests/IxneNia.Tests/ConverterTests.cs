/*
 * Tests the models' JSON converters through System.Text.Json. Enum values are read from codes or
 * numbers and written back as codes, and unrecognised status or state input falls back to Черновик
 * or Unchanged. Dates are read with or without a time but written as the date alone. Bill items
 * are read from a list of ids or a list of objects and written as objects.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Converters;
using IxneNia.Models.Accounting;
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;

namespace IxneNia.Tests;

public class ConverterTests
{
    static JsonSerializerOptions With(JsonConverter c) => new() { Converters = { c } };

    [Theory]
    [InlineData("\"draft\"", EstimateStatus.Черновик, "draft")]
    [InlineData("\"active\"", EstimateStatus.ВРаботе, "active")]
    [InlineData("\"in_work_pending\"", EstimateStatus.НаПодтверждении, "in_work_pending")]
    [InlineData("\"needs_revision\"", EstimateStatus.НаДоработку, "needs_revision")]
    [InlineData("\"completed\"", EstimateStatus.Завершенная, "completed")]
    [InlineData("\"archived\"", EstimateStatus.НеАктуальная, "archived")]
    [InlineData("4", EstimateStatus.НаПодтверждении, "in_work_pending")]
    [InlineData("\"bogus\"", EstimateStatus.Черновик, "draft")]
    [InlineData("true", EstimateStatus.Черновик, "draft")]
    public void Estimate_status_reads_codes_and_numbers_and_writes_codes(string json, EstimateStatus status, string code)
    {
        // A number reads as the matching status, so 4 gives НаПодтверждении. An unknown string and
        // a non-string token such as true both read as Черновик, so those rows also write draft.
        var o = With(new EstimateStatusJsonConverter());
        Assert.Equal(status, JsonSerializer.Deserialize<EstimateStatus>(json, o));
        Assert.Equal($"\"{code}\"", JsonSerializer.Serialize(status, o));
    }

    [Theory]
    [InlineData("\"unchanged\"", ItemChangeState.Unchanged, "unchanged")]
    [InlineData("\"added\"", ItemChangeState.Added, "added")]
    [InlineData("\"modified\"", ItemChangeState.Modified, "modified")]
    [InlineData("\"deleted\"", ItemChangeState.Deleted, "deleted")]
    [InlineData("2", ItemChangeState.Modified, "modified")]
    [InlineData("\"other\"", ItemChangeState.Unchanged, "unchanged")]
    public void Item_change_state_reads_codes_and_numbers_and_writes_codes(string json, ItemChangeState state, string code)
    {
        // The same rules apply: 2 reads as Modified and an unknown code reads as Unchanged.
        var o = With(new ItemChangeStateJsonConverter());
        Assert.Equal(state, JsonSerializer.Deserialize<ItemChangeState>(json, o));
        Assert.Equal($"\"{code}\"", JsonSerializer.Serialize(state, o));
    }

    [Theory]
    [InlineData("\"active\"", ClientStatus.Активный, "active")]
    [InlineData("\"archived\"", ClientStatus.Закрытый, "archived")]
    [InlineData("0", ClientStatus.Активный, "active")]
    [InlineData("1", ClientStatus.Закрытый, "archived")]
    [InlineData("null", ClientStatus.Активный, "active")]
    public void Client_status_reads_codes_numbers_and_null_and_writes_codes(string json, ClientStatus status, string code)
    {
        // No options are given, so the converter must be attached to ClientStatus itself, because
        // default options read no enum from a string. JSON null reads as Активный instead of
        // failing.
        Assert.Equal(status, JsonSerializer.Deserialize<ClientStatus>(json));
        Assert.Equal($"\"{code}\"", JsonSerializer.Serialize(status));
    }

    static readonly JsonSerializerOptions Dates = new() { Converters = { new JsonDateConverter(), new JsonNullableDateConverter() } };

    [Theory]
    [InlineData("\"2024-03-05\"", 0)]
    [InlineData("\"2024-03-05T10:20:00\"", 10)]
    public void Dates_read_the_date_or_other_forms_and_write_only_the_date(string json, int hour)
    {
        // hour 0 expects midnight for the date-only input, and hour 10 expects 10:20 (hour * 2
        // minutes) for the timestamp. Writing drops the time in both cases.
        var want = new DateTime(2024, 3, 5, hour, hour * 2, 0);
        Assert.Equal(want, JsonSerializer.Deserialize<DateTime>(json, Dates));
        Assert.Equal(want, JsonSerializer.Deserialize<DateTime?>(json, Dates));
        Assert.Equal("\"2024-03-05\"", JsonSerializer.Serialize(want, Dates));
        Assert.Equal("\"2024-03-05\"", JsonSerializer.Serialize<DateTime?>(want, Dates));
    }

    [Theory]
    [InlineData("null")]
    [InlineData("\"  \"")]
    public void Nullable_date_reads_null_and_blank_as_null_and_writes_null(string json)
    {
        // Null and a whitespace-only string both read as null, and a null value is written as the
        // JSON literal null.
        Assert.Null(JsonSerializer.Deserialize<DateTime?>(json, Dates));
        Assert.Equal("null", JsonSerializer.Serialize<DateTime?>(null, Dates));
    }

    [Theory]
    [InlineData("\"not a date\"")]
    [InlineData("20240305")]
    public void Dates_reject_unreadable_values(string json)
    {
        // Only failure is checked, not the exception type. A bare number is refused just like
        // unreadable text.
        Assert.ThrowsAny<Exception>(() => JsonSerializer.Deserialize<DateTime>(json, Dates));
        Assert.ThrowsAny<Exception>(() => JsonSerializer.Deserialize<DateTime?>(json, Dates));
    }

    static readonly Guid A = Guid.Parse("aaaaaaaa-0000-0000-0000-000000000001");
    static readonly Guid B = Guid.Parse("bbbbbbbb-0000-0000-0000-000000000002");

    [Fact]
    public void Bill_items_read_from_a_list_of_ids_skipping_bad_ones()
    {
        // In the $$ raw string, {{A}} interpolates and single braces stay literal. The entry that
        // is not a Guid is skipped, and items read from plain ids get Amount 0. The comment
        // property after the array must still be read.
        var bill = JsonSerializer.Deserialize<FundRequestBill>($$"""{"estimate_item_ids":["{{A}}","oops","{{B}}"],"comment":"after"}""")!;

        Assert.Equal(new[] { A, B }, bill.EstimateItems.Select(x => x.EstimateItemId));
        Assert.All(bill.EstimateItems, x => Assert.Equal(0m, x.Amount));
        Assert.Equal("after", bill.Comment);
    }

    [Fact]
    public void Bill_items_read_from_objects_and_write_back_as_objects()
    {
        var json = $$"""{"estimate_item_ids":[{"estimate_item_id":"{{A}}","amount":150.5},{"estimate_item_id":"{{B}}","amount":2}],"comment":"after"}""";
        var bill = JsonSerializer.Deserialize<FundRequestBill>(json)!;

        Assert.Equal(new[] { (A, 150.5m), (B, 2m) }, bill.EstimateItems.Select(x => (x.EstimateItemId, x.Amount)));
        Assert.Equal("after", bill.Comment);
        // In this ordinary interpolated string, {{ gives a literal brace, so the list must be
        // written as objects rather than plain ids.
        Assert.Contains($"\"estimate_item_ids\":[{{\"estimate_item_id\":\"{A}\"", JsonSerializer.Serialize(bill));
    }

    [Fact]
    public void Bill_items_must_be_an_array()
    {
        // A string where the list belongs fails with JsonException instead of being read as empty.
        Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<FundRequestBill>("""{"estimate_item_ids":"x"}"""));
    }
}
