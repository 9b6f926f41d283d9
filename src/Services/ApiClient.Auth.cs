using System.Net;
using System.Text.Json;
using IxneNia.Models.Api;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Auth and profile

    public Task<LoginResponse> LoginAsync(string login, string password, string? deviceId = null, string? deviceToken = null)
        => PostAuthAsync<LoginResponse>("auth/login/", new { login, password, device_id = deviceId, device_token = deviceToken });

    public Task<AppRegisterResponse> AppRegisterAsync(AppRegisterRequest request)
        => PostAuthAsync<AppRegisterResponse>("auth/app/register/", request);

    public Task<LoginResponse> VerifyEmailAsync(string email, string code)
        => PostAuthAsync<LoginResponse>("auth/app/verify-email/", new { email, code });

    public Task<LoginResponse> AppLoginAsync(string email, string password, string? deviceId = null)
        => PostAuthAsync<LoginResponse>("auth/app/login/", new { email, password, device_id = deviceId });

    public Task<BaseApiResponse> ResendCodeAsync(string email)
        => PostAuthAsync<BaseApiResponse>("auth/app/resend-code/", new { email });

    public Task<BaseApiResponse> RequestPasswordResetAsync(string email)
        => PostAuthAsync<BaseApiResponse>("auth/password-reset/request/", new { email });

    public Task<BaseApiResponse> ConfirmPasswordResetAsync(string email, string code, string newPassword)
        => PostAuthAsync<BaseApiResponse>("auth/password-reset/confirm/", new { email, code, new_password = newPassword });

    public Task<BaseApiResponse> RequestPasswordChangeAsync()
        => PostAuthAsync<BaseApiResponse>("auth/password-change/request/", null);

    public Task<BaseApiResponse> ConfirmPasswordChangeAsync(string email, string code, string newPassword)
        => PostAuthAsync<BaseApiResponse>("auth/password-change/confirm/", new { email, code, new_password = newPassword });

    public Task<VersionCheckResponse?> CheckVersionAsync(string platform = "windows")
        => GetAsync<VersionCheckResponse>(AddQuery("app/version/", ("platform", platform)));

    public async Task<UserDto?> GetMeAsync()
        => (await GetAsync<UserMeResponse>("users/me/"))?.User;

    public async Task<UserDto?> UpdateMeAsync(string? firstName = null, string? lastName = null, string? phone = null)
        => (await PatchAsync<UserMeResponse>("users/me/", new { first_name = firstName, last_name = lastName, phone }))?.User;

    public Task<List<PermissionDto>> GetPermissionsAsync()
        => GetListAsync<PermissionDto>("permissions/");

    /// <summary>
    /// POST of a sign-in call: a 400/401 answer {"success":false,"error":...} comes back as the
    /// response instead of an exception.
    /// </summary>
    private async Task<T> PostAuthAsync<T>(string url, object? data)
    {
        using var response = await _httpClient.PostAsync(ToApiUrl(url), ToJsonContent(data));
        if (response.StatusCode is HttpStatusCode.BadRequest or HttpStatusCode.Unauthorized)
        {
            try
            {
                using var doc = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
                if (doc.RootElement.ValueKind == JsonValueKind.Object
                    && doc.RootElement.TryGetProperty("success", out var success) && success.ValueKind == JsonValueKind.False)
                    return doc.RootElement.Deserialize<T>(JsonOptions)!;
            }
            catch (JsonException)
            {
            }
        }
        return ReadBody<T>(await ReadOrThrowAsync(response))!;
    }

    #endregion

    #region Companies and members

    public Task<List<CompanyDto>> GetCompaniesAsync()
        => GetListAsync<CompanyDto>("companies/");

    public Task<CompanyDto?> GetCompanyAsync(Guid companyId)
        => GetAsync<CompanyDto>($"companies/{companyId}/");

    public Task<CompanyDto?> CreateCompanyAsync(CompanyDto company)
        => PostAsync<CompanyDto>("companies/", company);

    public Task<CompanyDto?> UpdateCompanyAsync(Guid companyId, CompanyDto company)
        => PatchAsync<CompanyDto>($"companies/{companyId}/", company);

    public Task DeleteCompanyAsync(Guid companyId)
        => DeleteAsync($"companies/{companyId}/");

    public Task<CompanyStorageSummaryDto?> GetCompanyStorageAsync(Guid companyId)
        => GetAsync<CompanyStorageSummaryDto>($"companies/{companyId}/storage/");

    public Task<CreateStorageAddonPaymentResult?> CreateStorageAddonPaymentAsync(Guid companyId, string packageCode)
        => PostAsync<CreateStorageAddonPaymentResult>($"companies/{companyId}/storage/addon-payment/", new { package_code = packageCode });

    public Task<List<CompanyMemberDto>> GetCompanyMembersAsync(Guid companyId)
        => GetListAsync<CompanyMemberDto>($"companies/{companyId}/members/");

    public Task<List<RoleDto>> GetCompanyRolesAsync(Guid companyId)
        => GetListAsync<RoleDto>($"companies/{companyId}/roles/");

    public async Task<PagedResponse<AuditLogEntry>> GetAuditLogsAsync(AuditLogQuery query)
        => await GetAsync<PagedResponse<AuditLogEntry>>(AddQuery("audit-logs/",
            ("company_id", query.CompanyId ?? _currentCompanyId), ("section", query.Section), ("action", query.Action),
            ("user_id", query.UserId), ("date_from", query.DateFrom), ("date_to", query.DateTo),
            ("offset", query.Offset), ("limit", query.Limit))) ?? new();

    public Task<List<AuditSectionOption>> GetAuditSectionsAsync(Guid companyId)
        => GetListAsync<AuditSectionOption>($"companies/{companyId}/audit-sections/");

    public Task<CompanyMemberDto?> SetMemberRoleAsync(Guid companyId, Guid memberId, Guid roleId)
        => PostAsync<CompanyMemberDto>($"companies/{companyId}/members/{memberId}/set_role/", new { role = roleId });

    public Task InviteByEmailAsync(Guid companyId, string email, string firstName, string lastName, string phone)
        => PostAsync<string>($"companies/{companyId}/members/invite-email/",
            new { email, first_name = firstName, last_name = lastName, phone });

    public Task<CompanyMemberDto?> ConfirmEmailInviteAsync(Guid companyId, string email, string code)
        => PostAsync<CompanyMemberDto>($"companies/{companyId}/members/confirm-email-invite/", new { email, code });

    public Task RemoveCompanyMemberAsync(Guid companyId, Guid memberId)
        => DeleteAsync($"companies/{companyId}/members/{memberId}/");

    public Task RemoveCompanyMemberHeavyAsync(Guid companyId, Guid memberId)
        => DeleteAsync($"companies/{companyId}/members/{memberId}/remove_heavy/");

    #endregion

    #region Subscriptions

    public Task<List<SubscriptionPlanDto>> GetSubscriptionPlansAsync(Guid? companyId = null)
        => GetListAsync<SubscriptionPlanDto>(AddQuery("subscriptions/plans/", ("company_id", companyId ?? _currentCompanyId)));

    public Task<SubscriptionStatusResponse?> GetSubscriptionStatusAsync(Guid? companyId = null)
        => GetAsync<SubscriptionStatusResponse>(AddQuery("subscriptions/status/", ("company_id", companyId ?? _currentCompanyId)));

    public Task<CreateSubscriptionResult?> CreateSubscriptionAsync(Guid planId, Guid companyId)
        => PostAsync<CreateSubscriptionResult>("subscriptions/", new { plan_id = planId, company_id = companyId });

    public async Task<List<SubscriptionDetailsDto>?> GetSubscriptionsAsync()
        => await GetListAsync<SubscriptionDetailsDto>(AddQuery("subscriptions/", ("company_id", _currentCompanyId)));

    public Task<CancelSubscriptionResult?> CancelSubscriptionAsync(Guid subscriptionId)
        => PostAsync<CancelSubscriptionResult>($"subscriptions/{subscriptionId}/cancel/", null);

    #endregion
}
