/*
 * Tests BillValidationHelper, which checks a fund-request bill against estimate items and returns
 * an (IsValid, message) pair. Line builds bill lines tied to the one reference item of 10 units at
 * 100, and the cases cover a null bill, missing counterparties, lines above the estimate that need
 * a comment, and cases where that comparison is skipped.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Estimates;
using IxneNia.Shared.Helpers;

namespace IxneNia.Tests;

public class BillValidationTests
{
    static readonly Guid ItemId = Guid.NewGuid();
    static readonly EstimateItem[] Estimate = { new() { Id = ItemId, Name = "Кладка", Quantity = 10, Price = 100 } };

    static FundRequestBillItemDto Line(decimal qty = 10, decimal price = 100, string? comment = null, bool counterparty = true) => new()
    {
        EstimateItemId = ItemId, Name = "Кладка", Quantity = qty, Price = price, Comment = comment,
        CounterpartyId = counterparty ? Guid.NewGuid() : null
    };

    [Fact]
    public void A_bill_within_the_estimate_with_counterparties_passes()
    {
        // Passes even though the two lines together hold 15 units against the item's 10, so lines
        // are not summed here.
        var bill = new FundRequestBill { EstimateItems = { Line(), Line(5, 90) } };
        Assert.Equal((true, ""), BillValidationHelper.ValidateBill(bill, Estimate));
    }

    [Fact]
    public void A_missing_bill_fails()
    {
        Assert.Equal((false, "Счет не найден."), BillValidationHelper.ValidateBill(null));
    }

    [Fact]
    public void Every_line_needs_a_counterparty_and_that_is_checked_first()
    {
        // Line(11) is above the estimate and has no comment. The counterparty message still comes
        // back, which shows that check runs first. Guid.Empty counts as missing.
        var empty = Line(11);
        empty.CounterpartyId = Guid.Empty;
        foreach (var bad in new[] { Line(11, counterparty: false), empty })
        {
            var (ok, message) = BillValidationHelper.ValidateBill(new FundRequestBill { EstimateItems = { Line(), bad } }, Estimate);
            Assert.False(ok);
            Assert.Contains("контрагентов", message);
        }
        Assert.True(BillValidationHelper.ValidateCounterparties(new List<FundRequestBillItemDto>()).IsValid);
    }

    [Theory]
    [InlineData(10.001, 100, null, true)]
    [InlineData(10.0011, 100, null, false)]
    [InlineData(10, 100.01, null, true)]
    [InlineData(10, 100.011, null, false)]
    [InlineData(12, 150, "  ", false)]
    [InlineData(12, 150, "Доп. объём", true)]
    public void Lines_over_the_estimate_need_a_comment(double qty, double price, string? comment, bool valid)
    {
        // InlineData cannot hold decimal, so the doubles are cast. Against 10 and 100, quantity
        // 10.001 and price 100.01 pass without a comment, but 10.0011 and 100.011 do not. A blank
        // comment counts as none.
        var bill = new FundRequestBill { EstimateItems = { Line((decimal)qty, (decimal)price, comment) } };
        var (ok, message) = BillValidationHelper.ValidateBill(bill, Estimate);

        Assert.Equal(valid, ok);
        if (!valid) Assert.Contains("'Кладка'", message);
    }

    [Fact]
    public void Comments_are_not_checked_without_estimate_items_or_a_matching_item()
    {
        var over = new FundRequestBill { EstimateItems = { Line(99) } };
        var unmatched = new FundRequestBill { EstimateItems = { Line(99) } };
        unmatched.EstimateItems[0].EstimateItemId = Guid.NewGuid();

        // With no estimate items, or with an id that matches none of them, 99 units pass
        // unchecked.
        Assert.True(BillValidationHelper.ValidateBill(over).IsValid);
        Assert.True(BillValidationHelper.ValidateBill(unmatched, Estimate).IsValid);
    }
}
