namespace IxneNia.Models.Estimates;

/// <summary>
/// Возможные состояния позиции сметы в локальном кэше относительно сервера
/// </summary>
public enum ItemChangeState
{
    /// <summary>
    /// Позиция без локальных изменений (соответствует серверу)
    /// </summary>
    Unchanged = 0,
    
    /// <summary>
    /// Позиция создана локально и ожидает отправки на сервер
    /// </summary>
    Added = 1,
    
    /// <summary>
    /// Позиция отредактирована локально и ожидает отправки
    /// </summary>
    Modified = 2,
    
    /// <summary>
    /// Позиция удалена локально и ожидает подтверждения удаления на сервере
    /// </summary>
    Deleted = 3
}
