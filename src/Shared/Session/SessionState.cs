/*
 * Keeps the signed-in user, the tokens, the API client, the current company and the client, object
 * and estimate picked in the UI for the whole session. SetCompany and Clear reset the picked ids
 * and their HasUserSelected flags. They raise CompanyChanged only when the company actually
 * changes, and only after the reset, so handlers see the cleared selection.
 */
using System;
using IxneNia.Models.Api;
using IxneNia.Models.Settings;
using IxneNia.Services;

namespace IxneNia.Shared.Session
{
    public sealed class SessionState : ISessionState
    {
        public User? CurrentUser { get; private set; }
        public CompanyDto? CurrentCompany { get; private set; }
        public string? AccessToken { get; private set; }
        public string? RefreshToken { get; private set; }
        public IApiClient? ApiClient { get; private set; }

        // === Глобальные состояния выбора ===
        public Guid? SelectedClientId { get; set; }
        public Guid? SelectedConstructionObjectId { get; set; }
        public Guid? SelectedEstimateId { get; set; }

        public bool HasUserSelectedClient { get; set; }
        public bool HasUserSelectedObject { get; set; }
        public bool HasUserSelectedEstimate { get; set; }

        public event EventHandler<CompanyDto?>? CompanyChanged;

        /// <summary>
        /// Passing no apiClient keeps the client already stored.
        /// </summary>
        public void SetUser(User user, IApiClient? apiClient = null)
        {
            CurrentUser = user;
            if (apiClient != null)
                ApiClient = apiClient;
        }

        /// <summary>
        /// Omitting refresh overwrites any stored refresh token with null.
        /// </summary>
        public void SetTokens(string access, string? refresh = null)
        {
            AccessToken = access;
            RefreshToken = refresh;
        }

        public void SetCompany(CompanyDto? company)
        {
            // При смене компании сбрасываем выбранные клиента/объект/смету,
            // чтобы пользователь выбрал их заново.
            var oldId = CurrentCompany?.Id;
            CurrentCompany = company;
            // The company id is pushed to the API client on every call, even when it is unchanged.
            // Example: switching from a company to null resets all six selection fields and raises
            // CompanyChanged with null. Setting another object with the same id only replaces
            // CurrentCompany.
            ApiClient?.SetCompanyId(company?.Id);
            if (oldId != company?.Id)
            {
                SelectedClientId = null;
                SelectedConstructionObjectId = null;
                SelectedEstimateId = null;
                HasUserSelectedClient = false;
                HasUserSelectedObject = false;
                HasUserSelectedEstimate = false;
            }
            if (oldId != company?.Id)
                CompanyChanged?.Invoke(this, company);
        }

        public void Clear()
        {
            // Captured before clearing, so the event fires only if a company was set. ApiClient is
            // dropped here without a SetCompanyId call.
            var hadCompany = CurrentCompany != null;
            CurrentUser = null;
            CurrentCompany = null;
            AccessToken = null;
            RefreshToken = null;
            ApiClient = null;
            SelectedClientId = null;
            SelectedConstructionObjectId = null;
            SelectedEstimateId = null;
            HasUserSelectedClient = false;
            HasUserSelectedObject = false;
            HasUserSelectedEstimate = false;
            if (hadCompany)
                CompanyChanged?.Invoke(this, null);
        }
    }
}
