/*
 * Describes an application release as returned by the API, including the version string, a numeric
 * version code, change notes, update flags and a download URL. VersionCheckResponse and the
 * obsolete AppVersionInfo both inherit every field unchanged, so all three deserialize the same
 * JSON.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    /// <summary>
    /// Empty subclass that keeps older references compiling, with a compiler warning pointing to
    /// AppVersionDto.
    /// </summary>
    [Obsolete("Используйте AppVersionDto")]
    public class AppVersionInfo : AppVersionDto
    {
    }

    public class AppVersionDto
    {
        [JsonPropertyName("id")]
        public Guid? Id { get; set; }

        [JsonPropertyName("version")]
        public string? Version { get; set; }

        [JsonPropertyName("version_code")]
        public int VersionCode { get; set; }

        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("changes")]
        public string? Changes { get; set; }

        [JsonPropertyName("is_major_update")]
        public bool IsMajorUpdate { get; set; }

        [JsonPropertyName("is_required_update")]
        public bool IsRequiredUpdate { get; set; }

        [JsonPropertyName("file_url")]
        public string? FileUrl { get; set; }
    }

    /// <summary>
    /// Adds no members; it only gives the version-check reply its own type name.
    /// </summary>
    public class VersionCheckResponse : AppVersionDto
    {
    }
}
