/*
 * Checks a fund-request bill before approval and returns a success flag with a message instead of
 * throwing. ValidateBill runs the checks in order and stops at the first failure. The bill must
 * exist, and every line must have a counterparty. When estimate items are supplied, any line whose
 * quantity or price exceeds its matching estimate item must also carry a comment.
 */
using System.Linq;
using IxneNia.Models.Accounting;
using IxneNia.Models.Estimates;

namespace IxneNia.Shared.Helpers;

public static class BillValidationHelper
{
    public static (bool IsValid, string ErrorMessage) ValidateCounterparties(IEnumerable<FundRequestBillItemDto> items)
    {
        // A null or empty line list passes, so a bill with no lines is valid here.
        if (items == null || !items.Any()) return (true, string.Empty);
        
        // Guid.Empty is treated the same as null, meaning no counterparty chosen.
        if (items.Any(x => x.CounterpartyId == null || x.CounterpartyId == Guid.Empty))
        {
            return (false, "Необходимо выбрать контрагентов для всех позиций счета перед утверждением.");
        }
        return (true, string.Empty);
    }

    public static (bool IsValid, string ErrorMessage) ValidateComments(IEnumerable<FundRequestBillItemDto> items, IEnumerable<EstimateItem> estimateItems)
    {
        if (items == null || estimateItems == null) return (true, string.Empty);

        foreach (var item in items)
        {
            // Lines are matched by Id. A line with no matching estimate item is skipped, not
            // reported, and if ids repeat the first one wins.
            var estItem = estimateItems.FirstOrDefault(x => x.Id == item.EstimateItemId);
            if (estItem != null)
            {
                // Small tolerances keep rounding noise from counting as an excess. For example,
                // against an estimate price of 100.00 a bill price of 100.01 passes but 100.02
                // exceeds.
                bool isQuantityExceeds = item.Quantity > estItem.Quantity + 0.001m;
                bool isPriceExceeds = item.Price > estItem.Price + 0.01m;
                
                // A whitespace-only comment counts as missing, and only the first offending line
                // is named in the message.
                if ((isQuantityExceeds || isPriceExceeds) && string.IsNullOrWhiteSpace(item.Comment))
                {
                    return (false, $"Для позиции '{item.Name}' необходимо указать обоснование (комментарий), так как превышен объем или цена по смете.");
                }
            }
        }
        
        return (true, string.Empty);
    }

    public static (bool IsValid, string ErrorMessage) ValidateBill(FundRequestBill? bill, IEnumerable<EstimateItem>? estimateItems = null)
    {
        // Unlike an empty line list, a missing bill is an error.
        if (bill == null) return (false, "Счет не найден.");

        var cpResult = ValidateCounterparties(bill.EstimateItems);
        if (!cpResult.IsValid) return cpResult;

        // Without estimate items the comment check is skipped entirely, and only counterparties
        // are checked.
        if (estimateItems != null)
        {
            var commentsResult = ValidateComments(bill.EstimateItems, estimateItems);
            if (!commentsResult.IsValid) return commentsResult;
        }

        return (true, string.Empty);
    }
}
