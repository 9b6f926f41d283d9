namespace IxneNia.Models.Estimates;

/// <summary>
/// Тип элемента в иерархической структуре сметы
/// </summary>
public enum EstimateRowType
{
    /// <summary>
    /// Group is 0, the top level. Items sit beneath categories.
    /// </summary>
    Group,      // Этап
    Category,   // Раздел/Категория
    Item        // Работа/Услуга
}
