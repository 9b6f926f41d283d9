using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Ответ на сброс пароля: новый временный пароль пользователя
    /// </summary>
    public class AdminResetPasswordResponseDto
    {
        [JsonPropertyName("email")]
        public string? Email { get; set; }

        [JsonPropertyName("new_password")]
        public string? NewPassword { get; set; }
    }
}
