/*
 * Contract for per-session state: the signed-in user, the active company, the tokens and the API
 * client, plus the client, construction object and estimate the user has picked. Identity, token
 * and company values are read-only here and change only through the Set and Clear methods. Company
 * changes are announced through an event.
 */
using IxneNia.Models.Api;
using IxneNia.Models.Settings;
using IxneNia.Services;

namespace IxneNia.Shared.Session;

public interface ISessionState
{
    User? CurrentUser { get; }
    CompanyDto? CurrentCompany { get; }
    string? AccessToken { get; }
    string? RefreshToken { get; }
    IApiClient? ApiClient { get; }

    /// <summary>Выбранный клиент.</summary>
    Guid? SelectedClientId { get; set; }

    /// <summary>Выбранный объект строительства.</summary>
    Guid? SelectedConstructionObjectId { get; set; }

    /// <summary>Выбранная смета.</summary>
    Guid? SelectedEstimateId { get; set; }

    bool HasUserSelectedClient { get; set; }
    bool HasUserSelectedObject { get; set; }
    bool HasUserSelectedEstimate { get; set; }

    /// <summary>
    /// The handler receives the new company, which may be null.
    /// </summary>
    event EventHandler<CompanyDto?>? CompanyChanged;

    void SetUser(User user, IApiClient? apiClient = null);
    void SetTokens(string access, string? refresh = null);
    void SetCompany(CompanyDto? company);
    void Clear();
}
