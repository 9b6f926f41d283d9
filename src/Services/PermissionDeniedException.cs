using System;

namespace IxneNia.Services
{
    /// <summary>
    /// Исключение, выбрасываемое при отклонении запроса из-за недостаточных прав пользователя (HTTP 403).
    /// </summary>
    public class PermissionDeniedException : Exception
    {
        /// <summary>
        /// Raised for HTTP 403 answers. The parameterless form uses a fixed default message.
        /// </summary>
        public PermissionDeniedException() : base("Доступ запрещен.") { }
        public PermissionDeniedException(string message) : base(message) { }
    }
}
