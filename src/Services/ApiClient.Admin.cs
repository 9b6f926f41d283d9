using IxneNia.Models.Admin;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Service Admin

    public Task<GlobalSummaryDto?> GetGlobalSummaryAsync(int days = 30)
        => GetAsync<GlobalSummaryDto>($"admin/summary/?days={days}");

    public Task<List<CompanyAnalyticDto>> GetCompaniesAnalyticsAsync()
        => GetListAsync<CompanyAnalyticDto>("admin/companies/");

    public async Task<List<AdminSupportTicketDto>?> GetGlobalTicketsAsync()
        => await GetListAsync<AdminSupportTicketDto>("admin/tickets/");

    public async Task<List<AdminSupportMessageDto>?> GetTicketMessagesAsync(Guid ticketId)
        => await GetListAsync<AdminSupportMessageDto>($"admin/tickets/{ticketId}/messages/");

    public Task<AdminSupportMessageDto?> ReplyToTicketAsync(Guid ticketId, string text, IEnumerable<string>? filePaths = null)
        => PostFormAsync<AdminSupportMessageDto>($"admin/tickets/{ticketId}/reply/",
            new Dictionary<string, string?> { ["text"] = text }, "files", filePaths);

    /// <summary>
    /// Переключает обращение между открытым и закрытым; возвращает новое состояние (true — закрыто).
    /// </summary>
    public async Task<bool> ToggleTicketStatusAsync(Guid ticketId)
        => (await PostAsync<AdminSupportTicketDto>($"admin/tickets/{ticketId}/toggle_status/", null))?.IsClosed ?? false;

    public async Task<List<AdminSystemErrorDto>?> GetSystemErrorsAsync()
        => await GetListAsync<AdminSystemErrorDto>("admin/errors/");

    public async Task<List<AdminUserDto>?> GetAdminUsersAsync()
        => await GetListAsync<AdminUserDto>("admin/users/");

    public Task<AdminResetPasswordResponseDto?> ResetUserPasswordAsync(string userId)
        => PostAsync<AdminResetPasswordResponseDto>($"admin/users/{Uri.EscapeDataString(userId)}/reset_password/", null);

    /// <summary>
    /// Возвращает признак тестовой компании, как его сохранил сервер.
    /// </summary>
    public async Task<bool> ToggleTestCompanyAsync(string companyId, bool isTest)
        => (await PostAsync<CompanyAnalyticDto>($"admin/companies/{Uri.EscapeDataString(companyId)}/toggle_test/", new { is_test = isTest }))?.IsTest ?? false;

    #endregion
}
