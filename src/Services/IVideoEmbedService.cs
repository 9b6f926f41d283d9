/*
 * Contract that turns a nullable video URL into embed info, plus an enum of video hosts.
 */
namespace IxneNia.Services;

public interface IVideoEmbedService
{
    VideoEmbedInfo CreateEmbedInfo(string? videoUrl);
}

public enum VideoProvider
{
    /// <summary>
    /// Listed first, so Unknown is the enum's default value.
    /// </summary>
    Unknown,
    YouTube,
    Rutube,
    Vk
}
