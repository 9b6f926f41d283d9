/*
 * Turns a user-supplied video link into a link suitable for embedding, tagged with the provider it
 * came from. CreateEmbedInfo trims and parses the URL, then tries the YouTube, Rutube and VK
 * readers in turn. Each reader returns null when the host or path does not fit. The readers share
 * ParseQuery for query strings. Readers rebuild the embed address from the video id and any access
 * parameter, or pass an already embeddable link through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace IxneNia.Services
{
    /// <summary>
    /// An immutable result that keeps the trimmed input next to the computed embed address.
    /// </summary>
    public sealed class VideoEmbedInfo
    {
        public VideoEmbedInfo(VideoProvider provider, string originalUrl, string embedUrl)
        {
            Provider = provider;
            OriginalUrl = originalUrl;
            EmbedUrl = embedUrl;
        }

        public VideoProvider Provider { get; }

        public string OriginalUrl { get; }

        public string EmbedUrl { get; }
    }

    public sealed class VideoEmbedService : IVideoEmbedService
    {
        /// <summary>
        /// Returns null, despite the non-nullable return type, for blank input, a non-absolute URL,
        /// or, when no known host matches, a scheme other than http/https. Known hosts are tried
        /// first, in order YouTube, Rutube, VK.
        /// Any other http(s) link is returned with its own URL as the embed link.
        /// </summary>
        public VideoEmbedInfo CreateEmbedInfo(string? videoUrl)
        {
            if (string.IsNullOrWhiteSpace(videoUrl))
            {
                return null!;
            }

            // The trimmed text, not the raw input, becomes OriginalUrl in every result.
            string normalizedUrl = videoUrl.Trim();
            if (!Uri.TryCreate(normalizedUrl, UriKind.Absolute, out Uri uri))
            {
                return null!;
            }

            // Each reader returns null unless its host and path fit. A Rutube link with an unknown
            // path therefore falls through to VK and then to the generic http(s) case below.
            VideoEmbedInfo result = TryCreateYouTube(uri, normalizedUrl)
                ?? TryCreateRutube(uri, normalizedUrl)
                ?? TryCreateVk(uri, normalizedUrl);

            if (result != null)
            {
                return result;
            }

            if (uri.Scheme is "http" or "https")
            {
                return new VideoEmbedInfo(VideoProvider.Unknown, normalizedUrl, normalizedUrl);
            }

            return null!;
        }

        private static VideoEmbedInfo TryCreateYouTube(Uri uri, string originalUrl)
        {
            // The host is lowered first, so the exact youtu.be comparison ignores case. EndsWith
            // also accepts subdomains such as m.youtube.com.
            string host = uri.Host.ToLowerInvariant();
            string? videoId = null;

            if (host == "youtu.be" || host == "www.youtu.be")
            {
                // The query is not part of AbsolutePath, so "youtu.be/abc123?t=10" yields
                // "abc123".
                videoId = uri.AbsolutePath.Trim('/').Split('/').FirstOrDefault();
            }
            else if (host.EndsWith("youtube.com", StringComparison.OrdinalIgnoreCase))
            {
                var segments = uri.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
                // For /embed/ID, /shorts/ID and /live/ID, the id is the second segment, compared
                // case-sensitively. Any other path, such as /watch?v=XYZ, takes the id from the
                // "v" parameter.
                if (segments.Length >= 2
                    && (segments[0] == "embed" || segments[0] == "shorts" || segments[0] == "live"))
                {
                    videoId = segments[1];
                }
                else
                {
                    var query = ParseQuery(uri.Query);
                    videoId = query.GetValueOrDefault("v");
                }
            }

            if (string.IsNullOrWhiteSpace(videoId))
            {
                return null!;
            }

            // Only the id is carried over. Other parameters, such as a start time, are not part of
            // the embed address.
            return new VideoEmbedInfo(VideoProvider.YouTube, originalUrl, $"https://www.youtube.com/embed/{videoId}");
        }

        private static VideoEmbedInfo TryCreateRutube(Uri uri, string originalUrl)
        {
            if (!uri.Host.EndsWith("rutube.ru", StringComparison.OrdinalIgnoreCase))
            {
                return null!;
            }

            var segments = uri.AbsolutePath.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
            // Готовая ссылка плеера: /play/embed/id
            if (segments.Length >= 3 && segments[0] == "play" && segments[1] == "embed")
            {
                // A link that is already a player link is returned unchanged, including its query.
                return new VideoEmbedInfo(VideoProvider.Rutube, originalUrl, originalUrl);
            }

            // Закрытая ссылка: /video/private/id/?p=hash
            if (segments.Length >= 3 && segments[0] == "video" && segments[1] == "private")
            {
                var query = ParseQuery(uri.Query);
                string embedUrl = $"https://rutube.ru/play/embed/{segments[2]}";
                if (query.TryGetValue("p", out string p) && !string.IsNullOrWhiteSpace(p))
                {
                    embedUrl += "?p=" + Uri.EscapeDataString(p);
                }

                return new VideoEmbedInfo(VideoProvider.Rutube, originalUrl, embedUrl);
            }

            // Обычная ссылка: /video/id/
            if (segments.Length >= 2 && segments[0] == "video")
            {
                // This check comes after the private case. Otherwise "/video/private/ABC" would
                // match here and produce an embed for "private".
                return new VideoEmbedInfo(VideoProvider.Rutube, originalUrl, $"https://rutube.ru/play/embed/{segments[1]}");
            }

            // Other Rutube paths return null, so the link can still end up as an Unknown provider
            // with its own URL.
            return null!;
        }

        private static VideoEmbedInfo TryCreateVk(Uri uri, string originalUrl)
        {
            if (!uri.Host.EndsWith("vk.com", StringComparison.OrdinalIgnoreCase)
                && !uri.Host.EndsWith("vkvideo.ru", StringComparison.OrdinalIgnoreCase))
            {
                return null!;
            }

            // A link that is already on the VK player page is returned unchanged.
            if (uri.AbsolutePath.Trim('/').Equals("video_ext.php", StringComparison.OrdinalIgnoreCase))
            {
                return new VideoEmbedInfo(
                    VideoProvider.Vk,
                    originalUrl,
                    originalUrl);
            }

            Match match = Regex.Match(uri.AbsolutePath, @"video(?<oid>-?\d+)_(?<id>\d+)", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                return null!;
            }

            var query = ParseQuery(uri.Query);
            // The hash is optional. When present, it is unescaped by ParseQuery and escaped again
            // before being appended.
            string? hash = query.GetValueOrDefault("hash");
            string embedUrl = $"https://vk.com/video_ext.php?oid={match.Groups["oid"].Value}&id={match.Groups["id"].Value}";
            if (!string.IsNullOrWhiteSpace(hash))
            {
                embedUrl += $"&hash={Uri.EscapeDataString(hash)}";
            }

            return new VideoEmbedInfo(VideoProvider.Vk, originalUrl, embedUrl);
        }

        /// <summary>
        /// Parts without "=" are dropped, and keys are compared without regard to case. A key
        /// that repeats, in any case, keeps its first value.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string query)
        {
            // Only the first "=" splits a part, so "x=1=2" gives x = "1=2". For example,
            // "?a=1&b&A=2" yields only a = "1". UnescapeDataString leaves "+" as a plus sign
            // rather than a space. An empty query yields an empty dictionary.
            return query
                .TrimStart('?')
                .Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Split('=', 2))
                .Where(parts => parts.Length == 2)
                .GroupBy(parts => Uri.UnescapeDataString(parts[0]), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    group => group.Key,
                    group => Uri.UnescapeDataString(group.First()[1]),
                    StringComparer.OrdinalIgnoreCase);
        }
    }
}
