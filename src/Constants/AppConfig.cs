/*
 * Holds application-wide settings: links, app name, developer text and the default API address. It
 * also turns the packed integer version code into the dotted string shown in the UI.
 */
namespace IxneNia.Constants;

/// <summary>
/// Константы приложения - версии, URL, настройки
/// </summary>
public static class AppConfig
{
    // Поддержка
    public const string WebsiteUrl = "https://velravex.example/baro";
    public const string VelravexUrl = "https://velravex.example";
    public const string TelegramBotUrl = "https://t.me/ExampleBot";
    public const string TelegramChannelUrl = "https://t.me/ExampleBot";
    /// <summary>
    /// Built from AppVersion on each read, so the handle changes whenever AppVersionCode does.
    /// </summary>
    public static string TelegramBotHandle => $"BARO {AppVersion}"; // Используем текущую версию
    
    public const int AppVersionCode = 1000905;
    /// <summary>
    /// Computed on every access rather than stored, so changing AppVersionCode is enough to update
    /// the displayed version.
    /// </summary>
    public static string AppVersion => FormatVersion(AppVersionCode);
    public const string AppName = "BARO";
    
    // Версия для отображения в UI
    private const int VersionMajorDivisor = 1000000;
    private const int VersionMinorDivisor = 10000;
    private const int VersionBuildDivisor = 100;
    
    public static string FormatVersion(int versionCode)
    {
        // Формат: MAJOR.MINOR.BUILD.PATCH
        int major = versionCode / VersionMajorDivisor;
        int minor = (versionCode / VersionMinorDivisor) % VersionBuildDivisor;
        int build = (versionCode / VersionBuildDivisor) % VersionBuildDivisor;
        int patch = versionCode % VersionBuildDivisor;
        
        return $"{major}.{minor}.{build}.{patch}";
    }
    
    // URL по умолчанию
    public const string DefaultApiUrl = "https://baro.web.velravex.example";
    
    // Sentry DSN
    public const string SentryDsnMaui = "YOUR_SENTRY_DSN";
    public const string SentryDsnBarostat = "";
    
    // Разработчик
    public const string DeveloperName = "VelraVex";
    public const string CopyrightNotice = "© 2026 Все права защищены. Копирование, модификация и несанкционированный доступ караются по закону.";
}
