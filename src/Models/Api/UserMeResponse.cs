/*
 * Wraps the current user together with the companies tied to that user. Companies stays null when
 * the key is absent.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class UserMeResponse
    {
        [JsonPropertyName("user")]
        public UserDto User { get; set; }

        [JsonPropertyName("companies")]
        public List<CompanyDto>? Companies { get; set; }
    }
}
