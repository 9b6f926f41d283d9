using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    /// <summary>
    /// Общий ответ сервера на login/refresh.
    /// </summary>
    public class LoginResponse
    {
        /// <summary>Успешность входа.</summary>
        public bool Success { get; set; }

        /// <summary>Сообщение об ошибке (если Success=false).</summary>
        public string? Error { get; set; }

        /// <summary>Информация о пользователе (если Success=true).</summary>
        public UserDto? User { get; set; }

        /// <summary>Информация об аккаунте (если Success=true).</summary>
        public AccountDto? Account { get; set; }

        /// <summary>Токены доступа (если Success=true).</summary>
        public TokenDto? Tokens { get; set; }

        /// <summary>Список компаний пользователя (если Success=true).</summary>
        public List<CompanyDto>? Companies { get; set; }

        /// <summary>Информация об устройстве (если Success=true).</summary>
        public DeviceLoginDto? Device { get; set; }
    }

    /// <summary>
    /// Устаревшее имя DTO токенов логина.
    /// </summary>
    [System.Obsolete("Используйте TokenDto")]
    public class TokenInfo : TokenDto
    {
        // Наследует TokenDto
    }

    /// <summary>
    /// Токены авторизации.
    /// </summary>
    public class TokenDto
    {
        /// <summary>Access-токен.</summary>
        public string? Access { get; set; }

        /// <summary>Refresh-токен.</summary>
        public string? Refresh { get; set; }
    }

    /// <summary>
    /// Устаревшее имя DTO данных устройства.
    /// </summary>
    [System.Obsolete("Используйте DeviceLoginDto")]
    public class DeviceLoginInfo : DeviceLoginDto
    {
        // Наследует DeviceLoginDto
    }

    /// <summary>
    /// Данные устройства после входа.
    /// </summary>
    public class DeviceLoginDto
    {
        /// <summary>ID устройства.</summary>
        public string? DeviceId { get; set; }

        /// <summary>Токен устройства (для безопасного входа без логина/пароля).</summary>
        public string? DeviceToken { get; set; }

        /// <summary>Был ли только что создан токен устройства.</summary>
        public bool CreatedToken { get; set; }
    }

    /// <summary>
    /// Данные компании.
    /// </summary>
    public class CompanyDto
    {
        /// <summary>ID компании.</summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        /// <summary>Название компании.</summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>Логотип компании.</summary>
        [JsonPropertyName("logo_path")]
        public string? LogoPath { get; set; }

        /// <summary>ИНН компании.</summary>
        [JsonPropertyName("inn")]
        public string? INN { get; set; }

        /// <summary>КПП компании.</summary>
        [JsonPropertyName("kpp")]
        public string? KPP { get; set; }

        /// <summary>ОГРН компании.</summary>
        [JsonPropertyName("ogrn")]
        public string? OGRN { get; set; }

        /// <summary>Юридический адрес компании.</summary>
        [JsonPropertyName("legal_address")]
        public string? LegalAddress { get; set; }

        /// <summary>Фактический адрес компании.</summary>
        [JsonPropertyName("actual_address")]
        public string? ActualAddress { get; set; }

        /// <summary>Банк компании.</summary>
        [JsonPropertyName("bank_name")]
        public string? BankName { get; set; }

        /// <summary>БИК банка.</summary>
        [JsonPropertyName("bik")]
        public string? BIK { get; set; }

        /// <summary>Расчетный счет.</summary>
        [JsonPropertyName("checking_account")]
        public string? CheckingAccount { get; set; }

        /// <summary>Корреспондентский счет.</summary>
        [JsonPropertyName("correspondent_account")]
        public string? CorrespondentAccount { get; set; }

        /// <summary>Дата создания компании (UTC).</summary>
        [JsonPropertyName("created_at")]
        public DateTime? CreatedAt { get; set; }

        /// <summary>Пользователь является администратором компании.</summary>
        [JsonPropertyName("is_admin")]
        public bool IsAdmin { get; set; }

        /// <summary>Роль пользователя в компании.</summary>
        [JsonPropertyName("user_role_name")]
        public string? UserRoleName { get; set; }

        /// <summary>Есть ли у компании активная подписка.</summary>
        [JsonPropertyName("has_active_subscription")]
        public bool HasActiveSubscription { get; set; }

        /// <summary>Подписка компании.</summary>
        [JsonPropertyName("subscription")]
        public SubscriptionDto? Subscription { get; set; }

        /// <summary>Коды всех доступных пользователю прав.</summary>
        [JsonPropertyName("permissions")]
        public List<string> Permissions { get; set; } = new();
    }

    /// <summary>
    /// Участник компании.
    /// </summary>
    public class CompanyMemberDto
    {
        /// <summary>ID участия.</summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        /// <summary>ID пользователя.</summary>
        [JsonPropertyName("user")]
        public Guid UserId { get; set; }

        /// <summary>Логин пользователя.</summary>
        [JsonPropertyName("user_login")]
        public string? UserLogin { get; set; }

        /// <summary>Полное имя пользователя.</summary>
        [JsonPropertyName("user_full_name")]
        public string? FullName { get; set; }

        /// <summary>Email пользователя.</summary>
        [JsonPropertyName("user_email")]
        public string? UserEmail { get; set; }

        /// <summary>Telegram пользователя (@username).</summary>
        [JsonPropertyName("user_telegram_username")]
        public string? UserTelegramUsername { get; set; }

        /// <summary>Telegram пользователя (ID).</summary>
        [JsonPropertyName("user_telegram_id")]
        public long? UserTelegramId { get; set; }

        /// <summary>Отображаемое имя пользователя (Telegram, email или логин).</summary>
        [JsonPropertyName("user_display_name")]
        public string? UserDisplayName { get; set; }

        /// <summary>ID роли в компании.</summary>
        [JsonPropertyName("role")]
        public Guid? RoleId { get; set; }

        /// <summary>Название роли в компании.</summary>
        [JsonPropertyName("role_name")]
        public string? RoleName { get; set; }

        /// <summary>Является ли пользователь администратором компании.</summary>
        [JsonPropertyName("is_admin")]
        public bool IsAdmin { get; set; }
    }

    /// <summary>
    /// Устаревшее имя DTO аккаунта.
    /// </summary>
    [System.Obsolete("Используйте AccountDto")]
    public class AccountInfo : AccountDto
    {
        // Наследует AccountDto
    }

    /// <summary>
    /// Данные аккаунта.
    /// </summary>
    public class AccountDto
    {
        /// <summary>ID аккаунта.</summary>
        public Guid Id { get; set; }

        /// <summary>Статус аккаунта (активен/не активен).</summary>
        public bool IsActive { get; set; }
    }
}
