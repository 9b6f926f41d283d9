/*
 * Contract for app settings kept between runs: API address, saved login, device credentials,
 * chosen company, UI font and theme, and an auto-import flag, with Save as its only method.
 */
namespace IxneNia.Shared.Settings;

public interface IAppSettings
{
    string? ApiBaseUrl { get; set; }
    string? SavedLogin { get; set; }
    string? SavedPasswordHash { get; set; }

    string? DeviceId { get; set; }
    string? DeviceToken { get; set; }
    string? DevicePassword { get; set; }

    string? SelectedCompanyId { get; set; }
    string? SelectedCompanyName { get; set; }

    /// <summary>Семейство шрифта всего UI.</summary>
    string? SelectedFontFamily { get; set; }

    /// <summary>Id темы оформления.</summary>
    string? Theme { get; set; }

    bool AutoImportDone { get; set; }

    void Save();
}
