/*
 * Holds per-company usage and billing figures for an admin analytics view. The serializer fills
 * the JSON-mapped properties, and the JsonIgnore properties derive display strings from them on
 * every read without storing anything. Storage bytes become a unit string, revenue becomes a
 * monthly amount, plan fields become one tariff label, and the expiry becomes a short date. The
 * private FormatBytes helper has an identical copy in GlobalSummaryDto, so a change to the format
 * in one should be made in the other.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    public class CompanyAnalyticDto
    {
        [JsonPropertyName("id")]
        public string? Id { get; set; }

        [JsonPropertyName("name")]
        public string? Name { get; set; }

        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; }

        [JsonPropertyName("members_count")]
        public int MembersCount { get; set; }

        [JsonPropertyName("estimates_count")]
        public int EstimatesCount { get; set; }

        [JsonPropertyName("storage_usage_bytes")]
        public long StorageUsageBytes { get; set; }

        [JsonPropertyName("active_plan")]
        public string ActivePlan { get; set; }

        [JsonPropertyName("plan_display_name")]
        public string? PlanDisplayName { get; set; }

        [JsonPropertyName("plan_tier_name")]
        public string? PlanTierName { get; set; }

        [JsonPropertyName("subscription_status")]
        public string SubscriptionStatus { get; set; }

        [JsonPropertyName("monthly_revenue")]
        public decimal MonthlyRevenue { get; set; }

        [JsonPropertyName("subscription_duration_months")]
        public int SubscriptionDurationMonths { get; set; }

        [JsonPropertyName("auto_renew")]
        public bool AutoRenew { get; set; }

        [JsonPropertyName("expires_at")]
        public DateTime? ExpiresAt { get; set; }

        [JsonPropertyName("last_activity")]
        public DateTime? LastActivity { get; set; }

        [JsonPropertyName("is_sleeping")]
        public bool IsSleeping { get; set; }

        [JsonPropertyName("is_test")]
        public bool IsTest { get; set; }

        /// <summary>
        /// Computed on each access and kept out of JSON, so it is never sent back to the server.
        /// </summary>
        [JsonIgnore]
        public string StorageUsageFormatted => FormatBytes(StorageUsageBytes);

        /// <summary>
        /// N0 prints no fractional digits and uses the current culture's group separator, followed
        /// by a fixed ruble-per-month suffix.
        /// </summary>
        [JsonIgnore]
        public string MonthlyRevenueFormatted => $"{MonthlyRevenue:N0} ₽/мес";

        [JsonIgnore]
        public string TariffDisplay
        {
            get
            {
                // Zero or negative revenue wins over any plan names, so a company with a plan but
                // no revenue shows the fixed no-paid-tariff text.
                if (MonthlyRevenue <= 0)
                    return "Нет оплаченного тарифа";

                // With a tier, the label is "tier: plan", and the plan part falls back from
                // PlanDisplayName to ActivePlan to a fixed word; for example tier "Pro", display
                // name null and ActivePlan "basic" give "Pro: basic".
                if (!string.IsNullOrWhiteSpace(PlanTierName))
                    return $"{PlanTierName}: {PlanDisplayName ?? ActivePlan ?? "Тариф"}";

                return PlanDisplayName ?? ActivePlan ?? "Тариф";
            }
        }

        /// <summary>
        /// Shows only day.month.year, dropping the time, and shows a fixed no-date text when
        /// ExpiresAt is null.
        /// </summary>
        [JsonIgnore]
        public string ExpiresFormatted =>
            ExpiresAt.HasValue
                ? ExpiresAt.Value.ToString("dd.MM.yyyy")
                : "без даты";

        /// <summary>
        /// Divides by 1024 while the integer count is still at least 1024, stopping at TB. For
        /// example, 1536 gives size 1.5 with bytes 1, so it prints "1.5 KB". Zero or negative input
        /// never enters the loop and prints as bytes, such as "0 B". The "0.##" format keeps at
        /// most two decimals.
        /// </summary>
        private static string FormatBytes(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int unitIndex = 0;
            double size = bytes;
            while (unitIndex < units.Length - 1 && bytes >= 1024) { size /= 1024; bytes /= 1024; unitIndex++; }
            return $"{size:0.##} {units[unitIndex]}";
        }
    }
}
