/*
 * Row levels for a hierarchical table: group, category, item.
 */
namespace IxneNia.Models.Datebase
{
    public enum RowType
    {
        Group,
        Category,
        Item
    }
}
