using IxneNia.Converters;

namespace IxneNia.Models.Estimates;

/// <summary>
/// Тип кнопки добавления, которая должна отображаться под таблицей
/// </summary>
public enum AddButtonType
{
    /// <summary>
    /// Кнопка не отображается
    /// </summary>
    None,
    
    /// <summary>
    /// Кнопка добавления этапа (видна всегда для редактируемой сметы)
    /// </summary>
    AddStage,
    
    /// <summary>
    /// Кнопка добавления раздела (видна когда выбран этап/раздел/работа)
    /// </summary>
    AddCategory,
    
    /// <summary>
    /// Кнопка добавления услуги (видна когда выбран раздел или работа)
    /// </summary>
    AddService
}
