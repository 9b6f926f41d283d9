/*
 * Describes one upgrade option for a subscription: the target plan, an extra charge, and the days
 * converted from the remaining value along with the resulting expiry. Every field except the plan
 * ID is nullable, so any of them can be absent.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class UpgradeDto
    {
        [JsonPropertyName("target_plan_id")]
        public Guid TargetPlanId { get; set; }
        
        [JsonPropertyName("upcharge_amount")]
        public decimal? UpchargeAmount { get; set; }
        
        [JsonPropertyName("converted_days")]
        public int? ConvertedDays { get; set; }
        
        [JsonPropertyName("remaining_value")]
        public decimal? RemainingValue { get; set; }
        
        [JsonPropertyName("new_expiry_date")]
        public DateTime? NewExpiryDate { get; set; }
    }
}
