/*
 * Describes one subscription: its status, start and expiry, auto-renew flag, plan and any upgrade
 * options. The nullable fields let missing keys stay null instead of taking defaults.
 * SubscriptionDetails is an obsolete empty alias kept for older references.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class SubscriptionDetailsDto
    {
        [JsonPropertyName("id")]
        public Guid Id { get; set; }
        
        [JsonPropertyName("status")]
        public string? Status { get; set; }
        
        [JsonPropertyName("started_at")]
        public DateTime? StartedAt { get; set; }
        
        [JsonPropertyName("expires_at")]
        public DateTime? ExpiresAt { get; set; }
        
        /// <summary>
        /// Nullable so that an absent value can be told apart from an explicit false.
        /// </summary>
        [JsonPropertyName("auto_renew")]
        public bool? AutoRenew { get; set; }
        
        [JsonPropertyName("plan")]
        public SubscriptionPlanDto? Plan { get; set; }
        
        [JsonPropertyName("upgrade_info")]
        public List<UpgradeDto>? UpgradeInfo { get; set; }
    }

    [Obsolete("Используйте SubscriptionDetailsDto")]
    public class SubscriptionDetails : SubscriptionDetailsDto
    {
    }
}
