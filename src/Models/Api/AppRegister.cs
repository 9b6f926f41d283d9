using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Регистрация в приложении; код подтверждения уходит на Email.
/// </summary>
public class AppRegisterRequest
{
    [JsonPropertyName("email")]
    public string Email { get; set; } = "";

    [JsonPropertyName("password")]
    public string Password { get; set; } = "";

    [JsonPropertyName("first_name")]
    public string? FirstName { get; set; }

    [JsonPropertyName("last_name")]
    public string? LastName { get; set; }

    [JsonPropertyName("phone")]
    public string? Phone { get; set; }
}

/// <summary>
/// Ответ на регистрацию (success, message, error).
/// </summary>
public class AppRegisterResponse : BaseApiResponse
{
}
