/*
 * Snake_case keys naming editable estimate item fields, such as quantity, price and markup
 * percent.
 */
namespace IxneNia.Models.Estimates;

public static class EstimateItemFieldNames
{
    public const string Name = "name";
    public const string Unit = "unit";
    public const string Quantity = "quantity";
    public const string Price = "price";
    public const string MarkupPercent = "markup_percent";
}
