/*
 * Wraps the service's notification, support-ticket and training endpoints as thin calls on the
 * shared ApiClient request helpers. Each method builds a relative URL and returns the helper's
 * task, and no state is kept here. Notification calls name no company. Every support and training
 * call writes company_id into the query string itself rather than going through AddCompanyId.
 * Creating a ticket and replying to one go out as multipart form data, with local file paths
 * attached under the field name "files".
 */
using IxneNia.Models.Notifications;
using IxneNia.Models.Support;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Notifications

    public Task<List<NotificationDto>> GetNotificationsAsync()
        => GetListAsync<NotificationDto>("notifications/");

    /// <summary>
    /// A null result from GetAsync becomes 0, so callers always get a count.
    /// </summary>
    public async Task<int> GetUnreadNotificationCountAsync()
        => (await GetAsync<UnreadCountDto>("notifications/unread-count/"))?.Count ?? 0;

    /// <summary>
    /// The id is a string placed in the path, so it is percent-escaped, unlike the Guid ids below.
    /// The POST has no body, and returning Task hides whatever PostAsync&lt;string&gt; yields.
    /// </summary>
    public Task MarkNotificationReadAsync(string notificationId)
        => PostAsync<string>($"notifications/{Uri.EscapeDataString(notificationId)}/read/", null);

    public Task MarkAllNotificationsReadAsync() => PostAsync<string>("notifications/read-all/", null);

    public Task<List<NotificationPreferenceDto>> GetNotificationPreferencesAsync()
        => GetListAsync<NotificationPreferenceDto>("notifications/preferences/");

    /// <summary>
    /// The anonymous object's member names are already snake_case, so they give the JSON keys
    /// event_code and is_enabled directly. One preference is changed per call.
    /// </summary>
    public Task UpdateNotificationPreferenceAsync(string eventCode, bool isEnabled)
        => PatchAsync<string>("notifications/preferences/", new { event_code = eventCode, is_enabled = isEnabled });

    #endregion

    #region Support

    /// <summary>
    /// The Guid is interpolated in its default hyphenated form, as in every support call here.
    /// </summary>
    public Task<List<SupportTicketListItemDto>> GetSupportTicketsAsync(Guid companyId)
        => GetListAsync<SupportTicketListItemDto>($"support/tickets/?company_id={companyId}");

    public Task<SupportTicketDetailsDto?> GetSupportTicketAsync(Guid companyId, Guid ticketId)
        => GetAsync<SupportTicketDetailsDto>($"support/tickets/{ticketId}/?company_id={companyId}");

    /// <summary>
    /// Text and the optional subject travel as form fields. The paths in filePaths are handed to
    /// PostFormAsync under "files".
    /// </summary>
    public Task<SupportTicketDetailsDto?> CreateSupportTicketAsync(Guid companyId, string text, string? subject = null, IEnumerable<string>? filePaths = null)
        => PostFormAsync<SupportTicketDetailsDto>($"support/tickets/?company_id={companyId}",
            new Dictionary<string, string?> { ["text"] = text, ["subject"] = subject }, "files", filePaths);

    /// <summary>
    /// A reply has the same form shape as creating a ticket, with only the text field.
    /// </summary>
    public Task<SupportMessageDto?> ReplySupportTicketAsync(Guid companyId, Guid ticketId, string text, IEnumerable<string>? filePaths = null)
        => PostFormAsync<SupportMessageDto>($"support/tickets/{ticketId}/reply/?company_id={companyId}",
            new Dictionary<string, string?> { ["text"] = text }, "files", filePaths);

    public Task MarkSupportTicketReadAsync(Guid companyId, Guid ticketId)
        => PostAsync<string>($"support/tickets/{ticketId}/mark_read/?company_id={companyId}", null);

    /// <summary>
    /// Close, like reopen, returns the updated ticket details, while mark-read returns nothing to
    /// the caller.
    /// </summary>
    public Task<SupportTicketDetailsDto?> CloseSupportTicketAsync(Guid companyId, Guid ticketId)
        => PostAsync<SupportTicketDetailsDto>($"support/tickets/{ticketId}/close/?company_id={companyId}", null);

    public Task<SupportTicketDetailsDto?> ReopenSupportTicketAsync(Guid companyId, Guid ticketId)
        => PostAsync<SupportTicketDetailsDto>($"support/tickets/{ticketId}/reopen/?company_id={companyId}", null);

    public Task<List<TrainingCategoryDto>> GetTrainingCategoriesAsync(Guid companyId)
        => GetListAsync<TrainingCategoryDto>($"training/categories/?company_id={companyId}");

    #endregion
}
