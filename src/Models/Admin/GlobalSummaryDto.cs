/*
 * Carries platform-wide admin dashboard metrics as one JSON object. It holds revenue figures, user
 * activity counts, subscription counts, storage totals, and chart and status breakdown lists. The
 * JsonIgnore properties turn the raw counts into display strings at read time: a storage size, a
 * paying share of companies and an online share of users. Each share guards a zero or negative
 * total before it divides.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    public class GlobalSummaryDto
    {
        [JsonPropertyName("mrr")]
        public decimal Mrr { get; set; }

        [JsonPropertyName("arr")]
        public decimal Arr { get; set; }

        [JsonPropertyName("churn_rate")]
        public decimal ChurnRate { get; set; }

        [JsonPropertyName("arpu")]
        public decimal Arpu { get; set; }

        [JsonPropertyName("forecast_next_month")]
        public decimal ForecastNextMonth { get; set; }

        [JsonPropertyName("total_estimate_sum")]
        public decimal TotalEstimateSum { get; set; }

        [JsonPropertyName("online_users_count")]
        public int OnlineUsersCount { get; set; }

        [JsonPropertyName("dau")]
        public int Dau { get; set; }

        [JsonPropertyName("mau")]
        public int Mau { get; set; }

        [JsonPropertyName("retention_30d")]
        public decimal Retention30d { get; set; }

        /// <summary>
        /// Each list starts empty, so when the key is absent from the JSON the collection is empty
        /// rather than null; an explicit JSON null still replaces it with null.
        /// </summary>
        [JsonPropertyName("estimates_by_status")]
        public List<EstimateStatusCountDto> EstimatesByStatus { get; set; } = new();

        [JsonPropertyName("revenue_chart")]
        public List<ChartPointDto> RevenueChart { get; set; } = new();

        [JsonPropertyName("registrations_chart")]
        public List<ChartPointDto> RegistrationsChart { get; set; } = new();

        [JsonPropertyName("new_objects_30d_count")]
        public int NewObjects30dCount { get; set; }

        [JsonPropertyName("total_users_count")]
        public int TotalUsersCount { get; set; }

        [JsonPropertyName("total_companies_count")]
        public int TotalCompaniesCount { get; set; }

        [JsonPropertyName("paid_subscriptions_count")]
        public int PaidSubscriptionsCount { get; set; }

        [JsonPropertyName("trial_subscriptions_count")]
        public int TrialSubscriptionsCount { get; set; }

        [JsonPropertyName("system_errors_24h")]
        public int SystemErrors24h { get; set; }

        [JsonPropertyName("expiring_soon_7d")]
        public int ExpiringSoon7d { get; set; }

        [JsonPropertyName("total_storage_bytes")]
        public long TotalStorageBytes { get; set; }

        [JsonPropertyName("last_updated")]
        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// Uses the same 1024-step formatting as the per-company DTO, applied to the platform-wide
        /// total.
        /// </summary>
        [JsonIgnore]
        public string StorageUsageFormatted => FormatBytes(TotalStorageBytes);

        [JsonIgnore]
        public string PaidSubscriptionsDisplay
        {
            get
            {
                // Guards the division below, so with no companies the text reads zero with 0%
                // instead of dividing by zero.
                if (TotalCompaniesCount <= 0) return "Платящих: 0 (0%)";
                // The percent is the paying count over all companies. For example, 3 paid out of 8
                // gives 37.5, shown as "Платящих: 3 (37.5%)", because "0.#" keeps one decimal at
                // most.
                double percent = ((double)PaidSubscriptionsCount / TotalCompaniesCount) * 100.0;
                return $"Платящих: {PaidSubscriptionsCount} ({percent:0.#}%)";
            }
        }

        [JsonIgnore]
        public string OnlineUsersDisplay
        {
            get
            {
                // Same pattern for users: with 0 users it returns the zero text. For example, 5
                // online of 200 gives 2.5, shown as "Онлайн: 5 (2.5%)".
                if (TotalUsersCount <= 0) return "Онлайн: 0 (0%)";
                double percent = ((double)OnlineUsersCount / TotalUsersCount) * 100.0;
                return $"Онлайн: {OnlineUsersCount} ({percent:0.#}%)";
            }
        }

        /// <summary>
        /// Duplicate of the helper in CompanyAnalyticDto; 2048 bytes gives "2 KB", and values
        /// beyond TB stay in TB.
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
