/*
 * Tests rules held inside the models: version text, item and estimate or template totals, change
 * tracking of item fields, initials, permissions, pasting diagram items, storage size text and
 * company field definitions. Items gives two items, 2 × 100 with a 10% markup and 1 × 50, and the
 * computed totals ignore their stored cost values of 1.
 */
using System.Globalization;
using IxneNia.Constants;
using IxneNia.Definitions.Companys;
using IxneNia.Models.Accounting;
using IxneNia.Models.Admin;
using IxneNia.Models.Api;
using IxneNia.Models.Diagrams;
using IxneNia.Models.Estimates;
using IxneNia.Models.Settings;

namespace IxneNia.Tests;

public class ModelRuleTests
{
    static List<EstimateItem> Items() => new()
    {
        new() { Quantity = 2, Price = 100, MarkupPercent = 10, CostValue = 1, TotalCostValue = 1 },
        new() { Quantity = 1, Price = 50 },
    };

    [Theory]
    [InlineData(1000905, "1.0.9.5")]
    [InlineData(12345678, "12.34.56.78")]
    public void Version_code_formats_as_four_parts(int code, string text)
    {
        // The code splits into two-digit groups from the right, with leading zeros dropped:
        // 1000905 is 1|00|09|05, giving 1.0.9.5.
        Assert.Equal(text, AppConfig.FormatVersion(code));
    }

    [Theory]
    [InlineData(2, 500, 15, 1000, 1150)]
    [InlineData(0.5, 3, 0, 1.5, 1.5)]
    [InlineData(4, 25, -10, 100, 90)]
    public void Item_cost_is_quantity_times_price_and_only_its_own_markup_applies(double qty, double price, double markup, double cost, double total)
    {
        // Only the item's own markup counts; CategoryMarkupPercent and the stored CostValue do
        // not. For example, 2 × 500 = 1000, and 15% more is 1150. A −10% markup takes 100 down to
        // 90.
        var item = new EstimateItem { Quantity = (decimal)qty, Price = (decimal)price, MarkupPercent = (decimal)markup, CategoryMarkupPercent = 50, CostValue = 7 };
        Assert.Equal((decimal)cost, item.Cost);
        Assert.Equal((decimal)total, item.TotalCost);
    }

    [Fact]
    public void Estimate_totals_come_from_items_or_else_from_the_stored_total()
    {
        var e = new Estimate { Items = Items(), TotalCostValue = 9, UnforeseenExpensesAmount = 30, DiscountAmount = 20, DiscountPercent = 50, EstimateMarkupPercent = 10 };
        var bare = new Estimate { TotalCostValue = 100000, UnforeseenExpensesAmount = 2000, DiscountAmount = 5000, EstimateMarkupPercent = 10 };

        // BaseCost is 200 + 50 = 250. Item markups give 220 + 50 = 270, the 10% estimate markup
        // raises that to 297, and the markup amount is 297 − 250 = 47. The final total is 297 + 30
        // − 20 = 307. DiscountPercent 50 and the stored TotalCostValue 9 change nothing.
        Assert.Equal((250m, 297m, 47m, 307m), (e.BaseCost, e.TotalCost, e.TotalMarkupAmount, e.FinalTotalCost));
        // Without items, the stored 100000 is taken as TotalCost with no further markup. The final
        // total is 100000 + 2000 − 5000 = 97000.
        Assert.Equal((100000m, 97000m), (bare.TotalCost, bare.FinalTotalCost));
    }

    [Fact]
    public void Template_totals_prefer_items_and_fall_back_to_stored_values()
    {
        var withItems = new EstimateTemplate { Items = Items(), TotalCostValue = 1, UnforeseenExpensesAmount = 500, DiscountAmount = 300, EstimateMarkupPercent = 10 };
        var noList = new EstimateTemplate { Items = null!, BaseCostValue = 7, CostWithoutEstimateMarkupValue = 8, TotalCostValue = 10000, UnforeseenExpensesAmount = 500, DiscountAmount = 300 };
        var emptyList = new EstimateTemplate { BaseCostValue = 7, TotalCostValue = 10000 };

        // With items, the values are 250, 270 and 297 as above, and the final total is 297 + 500 −
        // 300 = 497. A null list takes each stored value instead, giving a final total of 10000 +
        // 500 − 300 = 10200.
        Assert.Equal((250m, 270m, 297m, 497m), (withItems.BaseCost, withItems.CostWithoutEstimateMarkup, withItems.TotalCost, withItems.FinalTotalCost));
        Assert.Equal((7m, 8m, 10000m, 10200m), (noList.BaseCost, noList.CostWithoutEstimateMarkup, noList.TotalCost, noList.FinalTotalCost));
        // With the default list, BaseCost is 0 rather than the stored 7, yet TotalCost still takes
        // the stored 10000.
        Assert.Equal((0m, 10000m), (emptyList.BaseCost, emptyList.TotalCost));
    }

    [Fact]
    public void Changed_fields_give_their_original_values()
    {
        var item = new EstimateItem { ChangedFields = new() { ["price"] = 120m, ["name"] = "Старое", ["unit"] = "м2" } };

        Assert.True(item.HasChanges && item.IsFieldChanged("price") && !item.IsFieldChanged("quantity"));
        Assert.Equal(120m, item.GetOriginalValue<decimal>("price"));
        Assert.Equal(120.0, item.GetOriginalValue<double>("price"));
        Assert.Equal("Старое", item.GetOriginalValue<string>("name"));
        Assert.Equal(0m, item.GetOriginalValue<decimal>("unit"));
        Assert.Equal(0m, item.GetOriginalValue<decimal>("quantity"));
        var read = System.Text.Json.JsonSerializer.Deserialize<EstimateItem>("""{"changed_fields":{"price":120,"name":"Старое"}}""")!;
        Assert.Equal((120m, "Старое"), (read.GetOriginalValue<decimal>("price"), read.GetOriginalValue<string>("name")));

        // The clone owns its own ChangedFields, so removing a key there leaves the original's
        // intact. Clearing HasChanges below nulls only that item's dictionary.
        var clone = item.Clone();
        clone.ChangedFields!.Remove("price");
        Assert.True(item.IsFieldChanged("price"));

        item.HasChanges = false;
        Assert.Null(item.ChangedFields);
        Assert.True(clone.HasChanges);
    }

    [Theory]
    [InlineData("ivan petrov", "IP")]
    [InlineData("  анна   мария иванова ", "АМ")]
    [InlineData("alpha", "A")]
    [InlineData("   ", "??")]
    public void Counterparty_initials_take_the_first_two_words(string name, string initials)
    {
        // Runs of spaces are ignored, and the first letters of the first two words are
        // upper-cased. One word gives one letter, and a blank name gives ??.
        Assert.Equal(initials, new Counterparty { Name = name }.Initials);
    }

    [Theory]
    [InlineData("Администратор", "", "AnyCode", true)]
    [InlineData("АДМИНИСТРАТОР", "", null, true)]
    [InlineData("Прораб", "ViewClients,EditClient", "viewclients", true)]
    [InlineData("Прораб", "ViewClients", "EditClient", false)]
    [InlineData("Прораб", "", "ViewClients", false)]
    [InlineData(null, "", "ViewClients", false)]
    public void Permission_check_grants_admins_everything_and_others_their_codes(string? role, string codes, string? code, bool granted)
    {
        var user = new User();
        if (role != null)
        {
            user.Role = new Role { Name = role };
            foreach (var c in codes.Split(',', StringSplitOptions.RemoveEmptyEntries))
                user.Role.Permissions.Add(new RolePermission { Permission = new Permission { Code = c } });
            user.Role.Permissions.Add(new RolePermission());
        }

        // The administrator role name matches in any case and grants the codes asked for here,
        // null included. Other codes match case-insensitively, and a user without a role is
        // refused. The added link with no Permission must not change the result.
        Assert.Equal(granted, user.HasPermission(code!));
    }

    [Fact]
    public void Pasted_diagram_item_copies_every_property_but_moves_and_rises()
    {
        var source = new DiagramItem
        {
            ItemId = "a", TemplateId = "t", Kind = ShapeKind.Line, Name = "Забор", X = 10, Y = 20, Width = 350, Height = 4,
            FillHex = "#111", StrokeHex = "#222", StrokeThickness = 3, Opacity = 0.5, IsVisible = false, ZIndex = 4,
            IsSelected = true, BoundEntityId = "e", IsLinear = true
        };
        // The offsets 5 and −5 move X and Y to 15, ZIndex rises from 4 to 5 and selection is
        // cleared. A Width of 350 gives LengthMeters 3.5.
        var copy = source.CloneForPaste("b", 5, -5);

        Assert.Equal(("b", 15d, 15d, 5, false, 3.5), (copy.ItemId, copy.X, copy.Y, copy.ZIndex, copy.IsSelected, copy.LengthMeters));
        var moved = new[] { "ItemId", "X", "Y", "ZIndex", "IsSelected" };
        // All other public properties, derived ones included, must equal the source's. A new
        // property that CloneForPaste does not copy will fail here.
        foreach (var p in typeof(DiagramItem).GetProperties().Where(p => !moved.Contains(p.Name)))
            Assert.Equal(p.GetValue(source), p.GetValue(copy));
    }

    [Theory]
    [InlineData(0L, "0 B")]
    [InlineData(1023L, "1023 B")]
    [InlineData(1054719L, "1.01 MB")]
    [InlineData(5L * 1024 * 1024, "5 MB")]
    [InlineData(1L << 40, "1 TB")]
    [InlineData(1L << 50, "1024 TB")]
    [InlineData(3L << 52, "12288 TB")]
    public void Storage_sizes_format_in_binary_units_up_to_TB(long bytes, string text)
    {
        // Invariant culture makes the decimal separator a dot. 1054719 / 1048576 ≈ 1.006, which
        // prints as 1.01 MB, and whole values print without decimals. Sizes past a TB stay in TB:
        // 3 × 2^52 bytes is 3 × 4096 = 12288 TB.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Assert.Equal(text, new GlobalSummaryDto { TotalStorageBytes = bytes }.StorageUsageFormatted);
        Assert.Equal(text, new CompanyAnalyticDto { StorageUsageBytes = bytes }.StorageUsageFormatted);
    }

    [Fact]
    public void Company_fields_name_real_company_properties()
    {
        // Every PropertyName must name a CompanyDto property, and no name may appear twice.
        Assert.All(CompanyFieldDefinitions.Fields, f => Assert.NotNull(typeof(CompanyDto).GetProperty(f.PropertyName)));
        Assert.Equal(CompanyFieldDefinitions.Fields.Count, CompanyFieldDefinitions.Fields.Select(f => f.PropertyName).Distinct().Count());
    }
}
