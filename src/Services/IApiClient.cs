/*
 * Declares the contract the app uses to talk to a remote API: where requests go, the login state,
 * and one async call per server action. Three setters hold shared state that later calls rely on:
 * the base URL, the access token and an optional company id. Nothing in the signatures passes the
 * token from a login call to SetAccessToken, so that wiring happens outside this contract. Most
 * calls take a companyId and return a model type, or nothing for deletes. A few generic helpers
 * take a raw URL for requests that have no typed method.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Admin;
using IxneNia.Models.Api;
using IxneNia.Models.Clients;
using IxneNia.Models.Datebase;
using IxneNia.Models.Documents;
using IxneNia.Models.Estimates;
using IxneNia.Models.History;
using IxneNia.Models.Notifications;
using IxneNia.Models.Objects;
using IxneNia.Models.Resources;
using IxneNia.Models.Salary;
using IxneNia.Models.Support;

namespace IxneNia.Services;

/// <summary>
/// Return types follow two patterns. Single-object results are nullable (T?), so callers must
/// handle null. List results are mostly non-nullable List&lt;T&gt;. The exceptions are
/// GetSubscriptionsAsync, GetProjectProfitabilityAsync, the database, unit and resource lookups,
/// and the admin lists, which return nullable lists and need a null check. GetCompanyAccountsAsync
/// returns IEnumerable rather than List.
/// </summary>
public interface IApiClient
{
    /// <summary>
    /// The base URL can be read back and replaced at run time through this pair. Every call
    /// declared below depends on it.
    /// </summary>
    string GetBaseUrl();
    void ConfigureBaseUrl(string baseUrl);

    /// <summary>
    /// Token state is set and cleared only through these two members. ClearToken takes no argument,
    /// so it removes whatever token is currently held.
    /// </summary>
    void SetAccessToken(string token);
    void ClearToken();
    /// <summary>
    /// The company id is nullable, so passing null is valid. Most calls below still take companyId
    /// as an explicit argument. A value set here does not replace those arguments in the
    /// signatures.
    /// </summary>
    void SetCompanyId(Guid? companyId);

    /// <summary>
    /// LoginAsync takes a login plus optional device id and device token. AppLoginAsync takes an
    /// email and only an optional device id. Both return the same LoginResponse type.
    /// </summary>
    Task<LoginResponse> LoginAsync(string login, string password, string? deviceId = null, string? deviceToken = null);
    Task<AppRegisterResponse> AppRegisterAsync(AppRegisterRequest request);
    /// <summary>
    /// Email verification returns a LoginResponse, the same type as the login calls. A successful
    /// verification is therefore handled the same way as a login by whoever consumes it.
    /// </summary>
    Task<LoginResponse> VerifyEmailAsync(string email, string code);
    Task<LoginResponse> AppLoginAsync(string email, string password, string? deviceId = null);
    Task<BaseApiResponse> ResendCodeAsync(string email);
    /// <summary>
    /// Password reset is a two-step pair. The request step takes only the email. The confirm step
    /// takes the email, a code and the new password.
    /// </summary>
    Task<BaseApiResponse> RequestPasswordResetAsync(string email);
    Task<BaseApiResponse> ConfirmPasswordResetAsync(string email, string code, string newPassword);
    /// <summary>
    /// Unlike the reset pair, the change request takes no arguments. The confirm step still takes
    /// an email, code and new password.
    /// </summary>
    Task<BaseApiResponse> RequestPasswordChangeAsync();
    Task<BaseApiResponse> ConfirmPasswordChangeAsync(string email, string code, string newPassword);
    /// <summary>
    /// With no argument, the platform sent is "windows".
    /// </summary>
    Task<VersionCheckResponse?> CheckVersionAsync(string platform = "windows");
    Task<UserDto?> GetMeAsync();
    /// <summary>
    /// Every field is optional and defaults to null, so a caller can pass just the fields it wants
    /// to change.
    /// </summary>
    Task<UserDto?> UpdateMeAsync(string? firstName = null, string? lastName = null, string? phone = null);
    Task<List<CompanyDto>> GetCompaniesAsync();
    Task<CompanyDto?> GetCompanyAsync(Guid companyId);
    Task<CompanyDto?> CreateCompanyAsync(CompanyDto company);
    Task<CompanyDto?> UpdateCompanyAsync(Guid companyId, CompanyDto company);
    Task DeleteCompanyAsync(Guid companyId);
    Task<CompanyStorageSummaryDto?> GetCompanyStorageAsync(Guid companyId);
    /// <summary>
    /// Storage add-ons are chosen by a string package code, not a Guid. The result describes a
    /// payment to be created.
    /// </summary>
    Task<CreateStorageAddonPaymentResult?> CreateStorageAddonPaymentAsync(Guid companyId, string packageCode);
    Task<List<CompanyMemberDto>> GetCompanyMembersAsync(Guid companyId);
    Task<List<RoleDto>> GetCompanyRolesAsync(Guid companyId);
    Task<PagedResponse<AuditLogEntry>> GetAuditLogsAsync(AuditLogQuery query);
    Task<List<AuditSectionOption>> GetAuditSectionsAsync(Guid companyId);
    Task<CompanyMemberDto?> SetMemberRoleAsync(Guid companyId, Guid memberId, Guid roleId);
    /// <summary>
    /// Invitation is a two-step exchange. Inviting returns nothing. Confirming with the email and
    /// code is what returns the resulting CompanyMemberDto.
    /// </summary>
    Task InviteByEmailAsync(Guid companyId, string email, string firstName, string lastName, string phone);
    Task<CompanyMemberDto?> ConfirmEmailInviteAsync(Guid companyId, string email, string code);
    Task RemoveCompanyMemberAsync(Guid companyId, Guid memberId);
    /// <summary>
    /// Takes exactly the same arguments as RemoveCompanyMemberAsync. The compiler cannot tell a
    /// call to one from a call to the other, so choose between them by name.
    /// </summary>
    Task RemoveCompanyMemberHeavyAsync(Guid companyId, Guid memberId);
    Task<List<Client>> GetClientsAsync(Guid companyId, ClientStatus? status = null);
    Task<List<ConstructionObject>> GetConstructionObjectsAsync(Guid companyId, Guid? clientId = null);
    /// <summary>
    /// The per-company list can be narrowed by construction object and status. The global variant
    /// takes only a status filter.
    /// </summary>
    Task<List<Estimate>> GetEstimatesAsync(Guid companyId, Guid? constructionObjectId = null, string? status = null);
    Task<List<Estimate>> GetGlobalEstimatesAsync(Guid companyId, string? status = null);
    /// <summary>
    /// The argument order here is estimateId then companyId, the reverse of nearly every other
    /// method. Both are Guid, so swapping them still compiles.
    /// </summary>
    Task<Estimate?> GetEstimateAsync(Guid estimateId, Guid companyId);
    Task<List<EstimateTemplateCategory>> GetEstimateTemplateCategoriesAsync(Guid companyId);
    Task<EstimateTemplateCategory?> CreateEstimateTemplateCategoryAsync(Guid companyId, string name, string? description = null);
    Task DeleteEstimateTemplateCategoryAsync(Guid companyId, Guid categoryId);
    Task<List<EstimateTemplate>> GetEstimateTemplatesAsync(Guid companyId, Guid? categoryId = null);
    Task<EstimateTemplate?> GetEstimateTemplateAsync(Guid companyId, Guid templateId);
    Task<EstimateTemplate?> CreateEstimateTemplateAsync(Guid companyId, EstimateTemplate template);
    Task<EstimateTemplate?> UpdateEstimateTemplateAsync(Guid companyId, Guid templateId, EstimateTemplate template);
    Task DeleteEstimateTemplateAsync(Guid companyId, Guid templateId);
    /// <summary>
    /// A template always needs a target construction object. The title is optional.
    /// </summary>
    Task<Estimate?> CreateEstimateFromTemplateAsync(Guid companyId, Guid templateId, Guid constructionObjectId, string? title = null);
    /// <summary>
    /// Every filter after companyId is optional, including a date range and a free-text event type.
    /// </summary>
    Task<ClientHistoryResponse?> GetClientHistoryAsync(Guid companyId, Guid? clientId = null, Guid? constructionObjectId = null, Guid? estimateId = null, DateTime? dateFrom = null, DateTime? dateTo = null, string? eventType = null);
    Task<Client?> GetClientAsync(Guid companyId, Guid clientId);
    Task<ConstructionObject?> GetConstructionObjectAsync(Guid companyId, Guid objectId);
    Task<Client?> CreateClientAsync(Guid companyId, ClientCreateDto client);
    Task<ConstructionObject?> CreateConstructionObjectAsync(Guid companyId, ConstructionObjectCreateDto obj);
    Task<Estimate?> CreateEstimateAsync(Guid companyId, Estimate estimate);
    Task<EstimateCalculationResponse?> CreateEstimateFromCalculatorAsync(Guid companyId, EstimateCalculationRequest request);
    Task DeleteClientAsync(Guid companyId, Guid clientId);
    Task DeleteConstructionObjectAsync(Guid companyId, Guid objectId);
    Task DeleteEstimateAsync(Guid companyId, Guid estimateId);
    Task<Client?> UpdateClientAsync(Guid companyId, Guid clientId, ClientUpdateDto client);
    Task<Client?> UpdateClientStatusAsync(Guid companyId, Guid clientId, ClientStatus status);
    Task<ConstructionObject?> UpdateConstructionObjectAsync(Guid companyId, Guid objectId, ConstructionObjectUpdateDto obj);
    Task<Estimate?> UpdateEstimateAsync(Guid companyId, Guid estimateId, Estimate estimate);
    Task<List<FundRequestAccessDto>> GetFundRequestAccessAsync(Guid companyId, Guid requestId);
    /// <summary>
    /// Adding or removing access returns the full access list, so a caller can refresh from the
    /// result without another fetch.
    /// </summary>
    Task<List<FundRequestAccessDto>> AddFundRequestAccessAsync(Guid companyId, Guid requestId, Guid userId);
    Task<List<FundRequestAccessDto>> DeleteFundRequestAccessAsync(Guid companyId, Guid requestId, Guid userId);
    /// <summary>
    /// The bill id is optional. The same call covers deleting with or without a specific bill.
    /// </summary>
    Task DeleteFundRequestAsync(Guid companyId, Guid requestId, Guid? billId = null);
    /// <summary>
    /// Moving an estimate to work requires a signed estimate file, passed as a path string. The
    /// comment is optional.
    /// </summary>
    Task<Estimate?> MoveEstimateToWorkAsync(Guid companyId, Guid estimateId, string signedEstimateFilePath, string? comment = null);
    Task<Estimate?> ApproveEstimateWorkAsync(Guid companyId, Guid estimateId);
    Task<Estimate?> ApproveEstimateChangesAsync(Guid companyId, Guid estimateId);
    Task<Estimate?> RejectEstimateChangesAsync(Guid companyId, Guid estimateId);
    Task<Estimate?> RejectEstimateWorkAsync(Guid companyId, Guid estimateId, string? comment = null);
    Task<List<EstimateDocument>> GetEstimateDocumentsAsync(Guid companyId, Guid estimateId);
    Task<EstimateDocument?> UploadEstimateDocumentAsync(Guid companyId, Guid estimateId, string documentType, string filePath);
    Task DeleteEstimateDocumentAsync(Guid companyId, Guid estimateId, Guid documentId);
    Task<AccountingEstimate?> GetEstimateAccountingAsync(Guid companyId, Guid estimateId);
    /// <summary>
    /// Paying and unpaying take a string item id and a decimal amount. Only the paying side accepts
    /// a date and a comment.
    /// </summary>
    Task<PayItemResponse?> PayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount, DateTime? date = null, string? comment = null);
    Task<PayItemResponse?> UnpayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount);
    Task<List<Income>> GetIncomesAsync(Guid companyId, DateTime? dateFrom = null, DateTime? dateTo = null, Guid? clientId = null, Guid? constructionObjectId = null, Guid? estimateId = null);
    Task<Income?> CreateIncomeAsync(Guid companyId, IncomeCreateDto income);
    Task<Income?> UpdateIncomeAsync(Guid companyId, Guid incomeId, IncomeCreateDto income);
    Task DeleteIncomeAsync(Guid companyId, Guid incomeId);
    Task<List<Account>> GetAccountsAsync(Guid companyId);
    Task<IEnumerable<CompanyAccountDto>> GetCompanyAccountsAsync(Guid companyId);
    /// <summary>
    /// The payload is typed as object for both create and update. The compiler does not check its
    /// shape, so callers must match what the server expects.
    /// </summary>
    Task<CompanyAccountDto?> CreateCompanyAccountAsync(Guid companyId, object data);
    Task<CompanyAccountDto?> UpdateCompanyAccountAsync(Guid companyId, Guid accountId, object data);
    Task DeleteCompanyAccountAsync(Guid companyId, Guid accountId);
    Task<Account?> CreateAccountAsync(Guid companyId, Account account);
    Task<Account?> UpdateAccountAsync(Guid companyId, Guid accountId, Account account);
    Task DeleteAccountAsync(Guid companyId, Guid accountId);
    Task<List<AccountBalance>> GetAccountBalancesAsync(Guid companyId);
    Task<List<Counterparty>> GetCounterpartiesAsync(Guid companyId);
    Task<CounterpartyUsage?> GetCounterpartyUsageAsync(Guid companyId, Guid counterpartyId);
    Task<Counterparty?> CreateCounterpartyAsync(Guid companyId, Counterparty counterparty);
    Task<Counterparty?> UpdateCounterpartyAsync(Guid companyId, Guid counterpartyId, Counterparty counterparty);
    Task DeleteCounterpartyAsync(Guid companyId, Guid counterpartyId);
    Task<List<IncomeArticle>> GetIncomeArticlesAsync(Guid companyId);
    Task<IncomeArticle?> CreateIncomeArticleAsync(Guid companyId, IncomeArticleDto article);
    Task<IncomeArticle?> UpdateIncomeArticleAsync(Guid companyId, Guid articleId, IncomeArticleDto article);
    Task DeleteIncomeArticleAsync(Guid companyId, Guid articleId);
    Task<List<ExpenseArticle>> GetExpenseArticlesAsync(Guid companyId);
    Task<ExpenseArticle?> CreateExpenseArticleAsync(Guid companyId, ExpenseArticleDto article);
    Task<ExpenseArticle?> UpdateExpenseArticleAsync(Guid companyId, Guid articleId, ExpenseArticleDto article);
    Task DeleteExpenseArticleAsync(Guid companyId, Guid articleId);
    Task<List<Expense>> GetExpensesAsync(Guid companyId, DateTime? dateFrom = null, DateTime? dateTo = null, Guid? clientId = null, Guid? constructionObjectId = null, Guid? estimateId = null, bool? requiresApproval = null);
    Task<Expense?> CreateExpenseAsync(Guid companyId, ExpenseCreateDto expense);
    Task<Expense?> UpdateExpenseAsync(Guid companyId, Guid expenseId, ExpenseCreateDto expense);
    Task DeleteExpenseAsync(Guid companyId, Guid expenseId);
    Task<Expense?> ApproveExpenseAsync(Guid companyId, Guid expenseId);
    Task<List<Transfer>> GetTransfersAsync(Guid companyId, DateTime? dateFrom = null, DateTime? dateTo = null);
    Task<Transfer?> CreateTransferAsync(Guid companyId, TransferCreateDto transfer);
    Task<Transfer?> UpdateTransferAsync(Guid companyId, Guid transferId, TransferCreateDto transfer);
    Task DeleteTransferAsync(Guid companyId, Guid transferId);
    /// <summary>
    /// Subscription plans and status take an optional company id. Listing and cancelling
    /// subscriptions are not scoped by company at all.
    /// </summary>
    Task<List<SubscriptionPlanDto>> GetSubscriptionPlansAsync(Guid? companyId = null);
    Task<SubscriptionStatusResponse?> GetSubscriptionStatusAsync(Guid? companyId = null);
    Task<CreateSubscriptionResult?> CreateSubscriptionAsync(Guid planId, Guid companyId);
    Task<List<SubscriptionDetailsDto>?> GetSubscriptionsAsync();
    Task<CancelSubscriptionResult?> CancelSubscriptionAsync(Guid subscriptionId);
    Task<List<ProjectProfitabilityReport>?> GetProjectProfitabilityAsync(Guid companyId);
    /// <summary>
    /// The two filter flags default differently: active clients only is true, active estimates only
    /// is false. Omitting both therefore still limits clients to active ones.
    /// </summary>
    Task<OwnerProjectReport?> GetOwnerProjectReportAsync(Guid companyId, Guid? clientId = null, Guid? constructionObjectId = null, Guid? estimateId = null, bool activeClientsOnly = true, bool activeEstimatesOnly = false);
    Task<PnlReport?> GetPnlReportAsync(Guid companyId, DateTime? dateFrom = null, DateTime? dateTo = null);
    Task<OwnerSalaryReport?> GetOwnerSalaryReportAsync(Guid companyId);
    /// <summary>
    /// Database items and groups are identified by string ids, unlike the Guid ids used elsewhere.
    /// Company units are identified by their name.
    /// </summary>
    Task<List<DatabaseGroup>?> GetDatabaseGroupsAsync(Guid companyId);
    Task<List<DatabaseItem>?> GetDatabaseItemsAsync(Guid companyId);
    Task DeleteDatabaseItemAsync(Guid companyId, string itemId);
    Task<List<string>?> GetCompanyUnitsAsync(Guid companyId);
    /// <summary>
    /// Creating a unit returns a nullable string rather than a model object.
    /// </summary>
    Task<string?> CreateCompanyUnitAsync(Guid companyId, string unitName);
    Task DeleteCompanyUnitAsync(Guid companyId, string unitName);
    Task<List<UnitOfMeasure>?> GetUnitsOfMeasureAsync(Guid? companyId = null);
    Task<List<ResourceType>?> GetResourceTypesAsync(Guid? companyId = null);
    Task<DatabaseItem?> CreateDatabaseItemAsync(Guid companyId, DatabaseItemCreate item);
    Task<DatabaseItem?> UpdateDatabaseItemAsync(Guid companyId, string itemId, DatabaseItemUpdate item);
    Task<DatabaseGroup?> CreateDatabaseGroupAsync(Guid companyId, string groupName);
    Task DeleteDatabaseGroupAsync(Guid companyId, string groupId);
    Task<ResourceType?> CreateResourceTypeAsync(Guid companyId, ResourceType resourceType);
    /// <summary>
    /// Paging uses nullable offset and limit alongside status, search and date filters, all
    /// optional.
    /// </summary>
    Task<List<FundRequest>> GetFundRequestsAsync(Guid companyId, FundRequestStatus? status = null, int? offset = null, int? limit = null, string? search = null, DateTime? dateFrom = null, DateTime? dateTo = null);
    Task<FundRequest?> GetFundRequestAsync(Guid companyId, Guid requestId);
    Task<FundRequest?> CreateFundRequestAsync(Guid companyId, FundRequestCreateDto dto);
    Task<FundRequest?> UpdateFundRequestAsync(Guid companyId, Guid requestId, FundRequestUpdateDto dto);
    /// <summary>
    /// Several files are sent in one call as path strings. The document kind defaults to "invoice".
    /// </summary>
    Task<FundRequestBill?> UploadFundRequestBillDocumentsAsync(Guid companyId, Guid requestId, Guid billId, IEnumerable<string> filePaths, string docKind = "invoice");
    /// <summary>
    /// Returns the raw bytes, empty when the body is empty.
    /// </summary>
    Task<byte[]?> DownloadFundRequestDocumentAsync(Guid companyId, Guid documentId);
    /// <summary>
    /// Every step in the approval workflow (approve, reject, send for revision, resubmit) names
    /// both the request and one of its bills. Each returns the whole FundRequest rather than the
    /// bill.
    /// </summary>
    Task<FundRequest?> ApproveFundRequestAsync(Guid companyId, Guid requestId, Guid billId);
    Task<FundRequest?> RejectFundRequestAsync(Guid companyId, Guid requestId, Guid billId, string? comment = null);
    Task<FundRequest?> SendFundRequestForRevisionAsync(Guid companyId, Guid requestId, Guid billId, string? comment = null);
    Task<FundRequest?> ResubmitFundRequestAsync(Guid companyId, Guid requestId, Guid billId);
    /// <summary>
    /// The optional excludeBillId lets the summary be computed without one bill's amounts.
    /// </summary>
    Task<EstimateBilledSummaryDto?> GetEstimateBilledSummaryAsync(Guid companyId, Guid estimateId, Guid? excludeBillId = null);
    /// <summary>
    /// Marking a bill paid requires the amount, date and account. The counterparty, item ids and
    /// deferred-payment details are optional. isDeferredPayment defaults to false, and
    /// deferredPaymentDate is a separate nullable value.
    /// </summary>
    Task<FundRequestBill?> MarkFundRequestBillPaidAsync(Guid companyId, Guid requestId, Guid billId, decimal paidAmount, DateTime paidAt, Guid accountId, string? comment = null, Guid? counterpartyId = null, IEnumerable<string>? itemIds = null, bool isDeferredPayment = false, DateTime? deferredPaymentDate = null);
    Task<List<EstimateComment>> GetEstimateCommentsAsync(Guid companyId, Guid estimateId);
    Task<EstimateDiffResponse?> GetEstimateItemsWithDiffAsync(Guid companyId, Guid estimateId);
    Task<OwnerEstimateItemsReport?> GetOwnerEstimateItemsReportAsync(Guid companyId, Guid estimateId);
    /// <summary>
    /// These generic helpers take a raw URL instead of typed arguments. The write helpers
    /// deserialize the response into the caller-chosen T, which may come back null.
    /// </summary>
    Task<Stream?> GetStreamAsync(string url);
    Task<T?> PostAsync<T>(string url, object data);
    /// <summary>
    /// Only the patch helper accepts a null body. Post and put require a data object.
    /// </summary>
    Task<T?> PatchAsync<T>(string url, object? data);
    Task<T?> PutAsync<T>(string url, object data);
    Task DeleteAsync(string url);
    Task<List<PermissionDto>> GetPermissionsAsync();
    Task<List<DocumentTemplateCategory>> GetDocumentTemplateCategoriesAsync(Guid companyId, string? source = null);
    Task<DocumentTemplateCategory?> CreateDocumentTemplateCategoryAsync(Guid companyId, string name, string? description = null);
    Task DeleteDocumentTemplateCategoryAsync(Guid companyId, Guid categoryId);
    Task<List<DocumentTemplate>> GetDocumentTemplatesAsync(Guid companyId, Guid? categoryId = null, string? source = null, string? search = null);
    Task<DocumentTemplate?> UploadDocumentTemplateAsync(Guid companyId, string name, string filePath, Guid? categoryId = null, string? description = null, Guid? sourceTemplateId = null);
    Task DeleteDocumentTemplateAsync(Guid companyId, Guid templateId);
    /// <summary>
    /// Task choices follow the same list, create, update and delete shape as the other catalogs.
    /// </summary>
    Task<List<TaskChoiceDto>> GetTaskChoicesAsync(Guid companyId);
    Task<TaskChoiceDto?> CreateTaskChoiceAsync(Guid companyId, TaskChoiceDto choice);
    Task<TaskChoiceDto?> UpdateTaskChoiceAsync(Guid companyId, Guid choiceId, TaskChoiceDto choice);
    Task DeleteTaskChoiceAsync(Guid companyId, Guid choiceId);
    /// <summary>
    /// Every filter is optional. Client and object ids are Guid, but performer and creator ids are
    /// strings. The ordering string is passed through as given.
    /// </summary>
    Task<List<TaskDto>> GetTasksAsync(Guid companyId, string? type = null, Guid? clientId = null, Guid? constructionObjectId = null, string? status = null, string? priority = null, string? section = null, string? performerId = null, string? creatorId = null, string? search = null, string? ordering = null);
    Task<TaskDto?> CreateTaskAsync(Guid companyId, TaskCreateDto taskData);
    Task<TaskDto?> UpdateTaskAsync(Guid companyId, Guid taskId, TaskUpdateDto taskData);
    Task DeleteTaskAsync(Guid companyId, Guid taskId);
    Task<TaskFileDto?> UploadTaskFileAsync(Guid companyId, Guid taskId, string filePath);

    /// <summary>
    /// Notifications take no company id. Ids here are strings, and the unread count comes back as a
    /// plain int.
    /// </summary>
    Task<List<NotificationDto>> GetNotificationsAsync();
    Task<int> GetUnreadNotificationCountAsync();
    Task MarkNotificationReadAsync(string notificationId);
    Task MarkAllNotificationsReadAsync();
    Task<List<NotificationPreferenceDto>> GetNotificationPreferencesAsync();
    /// <summary>
    /// Preferences are switched one event code at a time with an on/off flag.
    /// </summary>
    Task UpdateNotificationPreferenceAsync(string eventCode, bool isEnabled);

    Task<List<SupportTicketListItemDto>> GetSupportTicketsAsync(Guid companyId);
    Task<SupportTicketDetailsDto?> GetSupportTicketAsync(Guid companyId, Guid ticketId);
    /// <summary>
    /// Attachments for new tickets and replies are optional collections of path strings. The
    /// subject is optional only when creating a ticket.
    /// </summary>
    Task<SupportTicketDetailsDto?> CreateSupportTicketAsync(Guid companyId, string text, string? subject = null, IEnumerable<string>? filePaths = null);
    Task<SupportMessageDto?> ReplySupportTicketAsync(Guid companyId, Guid ticketId, string text, IEnumerable<string>? filePaths = null);
    Task MarkSupportTicketReadAsync(Guid companyId, Guid ticketId);
    Task<SupportTicketDetailsDto?> CloseSupportTicketAsync(Guid companyId, Guid ticketId);
    Task<SupportTicketDetailsDto?> ReopenSupportTicketAsync(Guid companyId, Guid ticketId);

    Task<List<TrainingCategoryDto>> GetTrainingCategoriesAsync(Guid companyId);

    /// <summary>
    /// The global summary covers 30 days unless another count is given.
    /// </summary>
    Task<GlobalSummaryDto?> GetGlobalSummaryAsync(int days = 30);
    Task<List<CompanyAnalyticDto>> GetCompaniesAnalyticsAsync();
    Task<List<AdminSupportTicketDto>?> GetGlobalTicketsAsync();
    Task<List<AdminSupportMessageDto>?> GetTicketMessagesAsync(Guid ticketId);
    Task<AdminSupportMessageDto?> ReplyToTicketAsync(Guid ticketId, string text, IEnumerable<string>? filePaths = null);
    /// <summary>
    /// Toggling ticket status returns only a bool, not the updated ticket.
    /// </summary>
    Task<bool> ToggleTicketStatusAsync(Guid ticketId);
    Task<List<AdminSystemErrorDto>?> GetSystemErrorsAsync();
    Task<List<AdminUserDto>?> GetAdminUsersAsync();
    /// <summary>
    /// Admin user and company operations identify targets by string ids, not Guid. Toggling the
    /// test flag sets the given bool value rather than flipping it.
    /// </summary>
    Task<AdminResetPasswordResponseDto?> ResetUserPasswordAsync(string userId);
    Task<bool> ToggleTestCompanyAsync(string companyId, bool isTest);
}
