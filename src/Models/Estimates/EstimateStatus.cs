namespace IxneNia.Models.Estimates;

/// <summary>
/// Статус сметы (Estimate)
/// </summary>
public enum EstimateStatus
{
    /// <summary>
    /// Черновик
    /// </summary>
    Черновик = 0,
    
    /// <summary>
    /// В работе
    /// </summary>
    ВРаботе = 1,
    
    /// <summary>
    /// Выполнена
    /// </summary>
    Завершенная = 2,
    
    /// <summary>
    /// Неактуальная
    /// </summary>
    НеАктуальная = 3,
    
    /// <summary>
    /// На подтверждении
    /// </summary>
    НаПодтверждении = 4,
    
    /// <summary>
    /// На доработку
    /// </summary>
    НаДоработку = 5
}
