namespace IxneNia.Models.Api
{
    /// <summary>
    /// Базовый ответ API.
    /// </summary>
    public class BaseApiResponse
    {
        /// <summary>Успешность запроса.</summary>
        public bool Success { get; set; }

        /// <summary>Сообщение в случае успеха.</summary>
        public string? Message { get; set; }

        /// <summary>Сообщение об ошибке (если Success=false).</summary>
        public string? Error { get; set; }
    }

    /// <summary>
    /// Базовый ответ API с данными.
    /// </summary>
    public class ApiResponse<T> : BaseApiResponse
    {
        /// <summary>Данные ответа.</summary>
        public T? Data { get; set; }
    }
}
