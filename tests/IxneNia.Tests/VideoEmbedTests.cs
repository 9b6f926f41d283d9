/*
 * Checks through xUnit theories that the embed service turns YouTube, Rutube and VK page links
 * into player URLs, passes other http links through trimmed under Unknown, and returns null for
 * unusable input.
 */
using IxneNia.Services;

namespace IxneNia.Tests;

public class VideoEmbedTests
{
    readonly IVideoEmbedService _service = new VideoEmbedService();

    /// <summary>
    /// YouTube drops extra query values such as t and si, while Rutube keeps p and VK keeps hash;
    /// links already in player form come back unchanged.
    /// </summary>
    [Theory]
    [InlineData("https://www.youtube.com/watch?v=abc123&t=5", VideoProvider.YouTube, "https://www.youtube.com/embed/abc123")]
    [InlineData("https://youtu.be/abc123?si=x", VideoProvider.YouTube, "https://www.youtube.com/embed/abc123")]
    [InlineData("https://m.youtube.com/shorts/abc123", VideoProvider.YouTube, "https://www.youtube.com/embed/abc123")]
    [InlineData("https://rutube.ru/video/0a1b2c/", VideoProvider.Rutube, "https://rutube.ru/play/embed/0a1b2c")]
    [InlineData("https://rutube.ru/video/private/0a1b2c/?p=Xy-Z_9", VideoProvider.Rutube, "https://rutube.ru/play/embed/0a1b2c?p=Xy-Z_9")]
    [InlineData("https://rutube.ru/video/private/0a1b2c/", VideoProvider.Rutube, "https://rutube.ru/play/embed/0a1b2c")]
    [InlineData("https://rutube.ru/play/embed/0a1b2c?p=q", VideoProvider.Rutube, "https://rutube.ru/play/embed/0a1b2c?p=q")]
    [InlineData("https://vk.com/video-123_456?hash=a%20b", VideoProvider.Vk, "https://vk.com/video_ext.php?oid=-123&id=456&hash=a%20b")]
    [InlineData("https://vkvideo.ru/video7_8", VideoProvider.Vk, "https://vk.com/video_ext.php?oid=7&id=8")]
    [InlineData("https://vk.com/video_ext.php?oid=1&id=2", VideoProvider.Vk, "https://vk.com/video_ext.php?oid=1&id=2")]
    [InlineData("https://www.youtube.com/feed", VideoProvider.Unknown, "https://www.youtube.com/feed")]
    [InlineData("  http://example.com/clip.mp4 ", VideoProvider.Unknown, "http://example.com/clip.mp4")]
    public void Known_links_become_player_links_and_other_http_links_pass_through(string url, VideoProvider provider, string embed)
    {
        var info = _service.CreateEmbedInfo(url);

        Assert.Equal(provider, info.Provider);
        Assert.Equal(embed, info.EmbedUrl);
        // OriginalUrl must equal the trimmed input, so the padded last case loses only its outer
        // spaces.
        Assert.Equal(url.Trim(), info.OriginalUrl);
    }

    /// <summary>
    /// The ftp case is a well-formed absolute URL, so it yields null for its scheme alone.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("   ")]
    [InlineData("rutube video")]
    [InlineData("ftp://example.com/clip.mp4")]
    public void Blank_invalid_and_non_http_input_gives_null(string? url)
    {
        Assert.Null(_service.CreateEmbedInfo(url));
    }
}
