using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    /// <summary>
    /// Информация о хранилище компании.
    /// </summary>
    public class CompanyStorageSummaryDto
    {
        /// <summary>ID компании.</summary>
        [JsonPropertyName("company_id")]
        public Guid CompanyId { get; set; }

        /// <summary>Использовано в байтах.</summary>
        [JsonPropertyName("used_bytes")]
        public long UsedBytes { get; set; }

        /// <summary>Лимит в байтах (тариф + доп. пакеты).</summary>
        [JsonPropertyName("limit_bytes")]
        public long LimitBytes { get; set; }

        /// <summary>Лимит тарифа в байтах.</summary>
        [JsonPropertyName("base_limit_bytes")]
        public long BaseLimitBytes { get; set; }

        /// <summary>Лимит дополнительных пакетов в байтах.</summary>
        [JsonPropertyName("addon_limit_bytes")]
        public long AddonLimitBytes { get; set; }

        /// <summary>Доступно в байтах.</summary>
        [JsonPropertyName("available_bytes")]
        public long AvailableBytes { get; set; }

        /// <summary>Процент использования (0–100).</summary>
        [JsonPropertyName("usage_percent")]
        public double UsagePercent { get; set; }

        /// <summary>Количество файлов.</summary>
        [JsonPropertyName("files_count")]
        public int FilesCount { get; set; }

        /// <summary>Использование хранилища по модулям.</summary>
        [JsonPropertyName("by_module")]
        public List<CompanyStorageModuleUsageDto> ByModule { get; set; } = new();

        /// <summary>Активные дополнительные пакеты хранилища.</summary>
        [JsonPropertyName("addon_packages")]
        public List<CompanyStorageAddonPackageDto> AddonPackages { get; set; } = new();

        /// <summary>Максимальный размер одного файла для текущего плана.</summary>
        [JsonPropertyName("max_upload_bytes")]
        public long MaxUploadBytes { get; set; }

        /// <summary>Можно ли добавить ещё файлы.</summary>
        [JsonPropertyName("can_upload")]
        public bool CanUpload { get; set; }
    }

    /// <summary>
    /// Устаревшее имя DTO подписки.
    /// </summary>
    [System.Obsolete("Используйте SubscriptionDto")]
    public class SubscriptionInfo : SubscriptionDto
    {
        // Наследует SubscriptionDto
    }

    /// <summary>
    /// Информация о подписке.
    /// </summary>
    public class SubscriptionDto
    {
        /// <summary>Статус подписки (active / expired / expiring_soon / no_subscription).</summary>
        [JsonPropertyName("status")]
        public string? Status { get; set; }

        /// <summary>Дата окончания подписки.</summary>
        [JsonPropertyName("expires_at")]
        public DateTime? ExpiresAt { get; set; }

        /// <summary>Дней до истечения подписки.</summary>
        [JsonPropertyName("days_until_expiry")]
        public int? DaysUntilExpiry { get; set; }

        /// <summary>Инфо о текущем тарифном плане.</summary>
        [JsonPropertyName("plan")]
        public SubscriptionPlanDto? Plan { get; set; }

        /// <summary>Список доступных вариантов для продления.</summary>
        [JsonPropertyName("upgrade_info")]
        public List<UpgradeDto>? UpgradeInfo { get; set; }
    }

    /// <summary>
    /// Устаревшее имя DTO тарифного плана.
    /// </summary>
    [System.Obsolete("Используйте SubscriptionPlanDto")]
    public class SubscriptionPlanInfo : SubscriptionPlanDto
    {
        // Наследует SubscriptionPlanDto
    }

    /// <summary>
    /// Информация о тарифном плане подписки.
    /// </summary>
    public class SubscriptionPlanDto
    {
        /// <summary>ID плана.</summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; }

        /// <summary>Название плана.</summary>
        [JsonPropertyName("name")]
        public string? Name { get; set; }

        /// <summary>Срок в месяцах.</summary>
        [JsonPropertyName("duration_months")]
        public int? DurationMonths { get; set; }

        /// <summary>Полная стоимость за весь срок.</summary>
        [JsonPropertyName("price_total")]
        public decimal? PriceTotal { get; set; }

        /// <summary>Базовая стоимость за месяц без скидки.</summary>
        [JsonPropertyName("price_base_month")]
        public decimal? PriceBaseMonth { get; set; }

        /// <summary>Эффективная стоимость за месяц (со скидкой).</summary>
        [JsonPropertyName("price_effective_month")]
        public decimal? PriceEffectiveMonth { get; set; }

        /// <summary>Процент скидки.</summary>
        [JsonPropertyName("discount_percent")]
        public int? DiscountPercent { get; set; }

        /// <summary>Описание варианта оплаты (с учётом скидки).</summary>
        [JsonPropertyName("description")]
        public string? Description { get; set; }

        /// <summary>Название для отображения (название + скидка).</summary>
        [JsonPropertyName("display_name")]
        public string? DisplayName { get; set; }

        /// <summary>Название тарифной группы.</summary>
        [JsonPropertyName("tier_name")]
        public string? TierName { get; set; }

        /// <summary>Описание тарифа.</summary>
        [JsonPropertyName("tier_description")]
        public string? TierDescription { get; set; }

        /// <summary>Уровень тарифа.</summary>
        [JsonPropertyName("level")]
        public int? Level { get; set; }

        /// <summary>Лимит хранилища в байтах.</summary>
        [JsonPropertyName("storage_limit_bytes")]
        public long? StorageLimitBytes { get; set; }

        /// <summary>Информация об обновлении тарифа.</summary>
        [JsonPropertyName("upgrade_info")]
        public UpgradeDto? UpgradeInfo { get; set; }
    }
}
