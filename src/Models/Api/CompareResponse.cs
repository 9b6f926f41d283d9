/*
 * Holds the result of comparing the current user with a target user, together with the conflicts
 * found and the companies that would be merged. The list properties have no initializer, so they
 * are null when their keys are absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class CompareResponse
    {
        [JsonPropertyName("success")]
        public bool Success { get; set; }

        [JsonPropertyName("current_user")]
        public UserDto CurrentUser { get; set; }

        [JsonPropertyName("target_user")]
        public UserDto TargetUser { get; set; }

        [JsonPropertyName("conflicts")]
        public List<string> Conflicts { get; set; }

        [JsonPropertyName("companies_to_merge")]
        public List<string> CompaniesToMerge { get; set; }
    }
}
