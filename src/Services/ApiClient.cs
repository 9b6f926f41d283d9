/*
 * Wraps the accounting endpoints of a REST API: company accounts and balances, incomes, expenses,
 * transfers, income and expense articles, counterparties, plus an estimate's documents and its
 * move-to-work and approve-work actions. Each method builds a relative URL, with the company
 * either in the path, as a company_id query value, through AddCompanyId, or only inside the
 * request body. The request is then sent either straight through the shared _httpClient or through
 * the PostAsync, PatchAsync, GetAsync and DeleteAsync helpers. Every direct call turns a
 * non-success status into an HttpRequestException that carries the status code and the raw
 * response body. List endpoints mostly go through DeserializeListOrPaginated, and single objects
 * are read with JsonOptions.
 */
using IxneNia.Models.Api;
using IxneNia.Models.Notifications;
using IxneNia.Models.Documents;
using IxneNia.Models.Clients;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace IxneNia.Services
{
    /// <summary>
    /// Клиент для работы с Django REST API
    /// </summary>
    public partial class ApiClient : IApiClient, IDisposable
    {
        /// <summary>
        /// Shared by every direct request here. The paths handed to it start with "/", so each is
        /// resolved against the client's BaseAddress and replaces any path segment that address
        /// carries.
        /// </summary>
        private HttpClient _httpClient;
        private string _baseUrl;
        private string? _accessToken;
        private Guid? _currentCompanyId;

        /// <summary>
        /// Получить счета компании
        /// </summary>
        public async Task<IEnumerable<CompanyAccountDto>> GetCompanyAccountsAsync(Guid companyId)
        {
            // The body is read before the status is checked so that a failure message can include
            // the server's reply. This pattern repeats in the direct calls below.
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/accounts/");
            var raw = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {raw}");

            // GetAccountsAsync calls this same URL and differs only in the element type it
            // deserializes into and in returning a List.
            return DeserializeListOrPaginated<CompanyAccountDto>(raw, JsonOptions);
        }

        /// <summary>
        /// Создать новый счет компании
        /// </summary>
        public async Task<CompanyAccountDto> CreateCompanyAccountAsync(Guid companyId, object data)
        {
            // data is an untyped object, so the JSON field names are whatever that object
            // serializes to. The caller decides which keys the server receives.
            return await PostAsync<CompanyAccountDto>($"companies/{companyId}/accounts/", data);
        }

        /// <summary>
        /// Обновить существующий счет компании
        /// </summary>
        public async Task<CompanyAccountDto> UpdateCompanyAccountAsync(Guid companyId, Guid accountId, CompanyAccountDto account)
        {
            // Both overloads PATCH the same URL. This one takes the typed DTO, and the next takes
            // any object, so its body holds only the members of whatever object is passed in.
            return await PatchAsync<CompanyAccountDto>($"companies/{companyId}/accounts/{accountId}/", account);
        }

        public async Task<CompanyAccountDto> UpdateCompanyAccountAsync(Guid companyId, Guid accountId, object data)
        {
            return await PatchAsync<CompanyAccountDto>($"companies/{companyId}/accounts/{accountId}/", data);
        }

        /// <summary>
        /// Удалить счет компании
        /// </summary>
        public async Task DeleteCompanyAccountAsync(Guid companyId, Guid accountId)
        {
            // Delegates to the DeleteAsync helper. DeleteAccountAsync, by contrast, calls the same
            // URL directly and does its own status check.
            await DeleteAsync($"companies/{companyId}/accounts/{accountId}/");
        }

        /// <summary>
        /// Получить все доходы компании с фильтрами
        /// </summary>
        public async Task<List<Models.Accounting.Income>> GetIncomesAsync(
            Guid companyId,
            DateTime? dateFrom = null,
            DateTime? dateTo = null,
            Guid? clientId = null,
            Guid? constructionObjectId = null,
            Guid? estimateId = null)
        {
            // Starts from the company-scoped endpoint. Each optional filter is then appended with
            // "?" if the URL has no query yet and "&" otherwise, so any subset of filters produces
            // a well-formed query. For example, with only clientId and estimateId set, two pairs
            // are added, client_id first and then estimate_id, each joined by the separator its
            // check picks.
            var endpoint = AddCompanyId("accounting/incomes/", companyId);

            // Dates are formatted as yyyy-MM-dd, so only the calendar day is sent and the time of
            // day is dropped.
            if (dateFrom.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_from={dateFrom.Value:yyyy-MM-dd}";
            if (dateTo.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_to={dateTo.Value:yyyy-MM-dd}";
            // Guids are written in their default hyphenated 36-character form.
            if (clientId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"client_id={clientId.Value}";
            if (constructionObjectId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"construction_object_id={constructionObjectId.Value}";
            if (estimateId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"estimate_id={estimateId.Value}";

            var fullUrl = $"/api/v1/{endpoint}";
            // Sent directly rather than through GetAsync, so the status check and list
            // deserialization happen here.
            var response = await _httpClient.GetAsync(fullUrl);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return DeserializeListOrPaginated<Models.Accounting.Income>(content, JsonOptions);
        }

        /// <summary>
        /// Создать новый доход
        /// </summary>
        public async Task<Models.Accounting.Income> CreateIncomeAsync(Guid companyId, Models.Accounting.IncomeCreateDto income)
        {
            // This mutates the caller's DTO. After the call, income.CompanyId equals companyId
            // even if the request then fails.
            income.CompanyId = companyId;
            // Явно передаем company_id в query параметре для обеспечения правильного контекста
            var endpoint = AddCompanyId("accounting/incomes/", companyId);
            // The method returns the server's Income built from the response, not the DTO that was
            // sent, so any fields the server fills in come from the reply.
            return await PostAsync<Models.Accounting.Income>(endpoint, income);
        }

        /// <summary>
        /// Обновить доход
        /// </summary>
        public async Task<Models.Accounting.Income> UpdateIncomeAsync(Guid companyId, Guid incomeId, Models.Accounting.IncomeCreateDto income)
        {
            // Unlike create, the URL here carries no company_id, so the company reaches the server
            // only through the DTO's CompanyId in the body.
            income.CompanyId = companyId;
            var endpoint = $"accounting/incomes/{incomeId}/";
            
            // Специальная сериализация для PATCH: все поля, даже null, чтобы Django увидел поле как переданное
            // With Never, a property left null on the DTO is written as "field": null. The server
            // may then clear that field instead of keeping its old value, so callers must fill in
            // every field they want to keep.
            var content = JsonSerializer.Serialize(income, PatchJsonOptions);
            
            
            // The using disposes the request content once the method ends.
            using var httpContent = new StringContent(content, Encoding.UTF8, "application/json");
            // This builds the PATCH by hand instead of using PatchAsync, because it serializes with
            // PatchJsonOptions.
            var response = await _httpClient.PatchAsync($"/api/v1/{endpoint}", httpContent);
            var respContent = await response.Content.ReadAsStringAsync();
            
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {respContent}");

            // The response is read with JsonOptions. PatchJsonOptions only shapes the outgoing
            // body.
            return JsonSerializer.Deserialize<Models.Accounting.Income>(respContent, JsonOptions);
        }

        public async Task<Models.Accounting.Income?> GetIncomeAsync(Guid companyId, Guid incomeId)
        {
            // The path passed here already starts with /api/v1/ and has company_id written inline,
            // instead of using AddCompanyId.
            var endpoint = $"/api/v1/accounting/incomes/{incomeId}/?company_id={companyId}";
            return await GetAsync<Models.Accounting.Income>(endpoint);
        }

        /// <summary>
        /// Удалить доход
        /// </summary>
        public async Task DeleteIncomeAsync(Guid companyId, Guid incomeId)
        {
            // The body is read only on failure. On success the method just returns, so callers get
            // no confirmation beyond the absence of an exception.
            var response = await _httpClient.DeleteAsync($"/api/v1/accounting/incomes/{incomeId}/?company_id={companyId}");

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        /// <summary>
        /// Получить все счета компании
        /// </summary>
        public async Task<List<Models.Accounting.Account>> GetAccountsAsync(Guid companyId)
        {
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/accounts/");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            // This is the same endpoint as GetCompanyAccountsAsync, read into the accounting
            // Account model instead.
            return DeserializeListOrPaginated<Models.Accounting.Account>(content, JsonOptions);
        }

        /// <summary>
        /// Создать новый счет
        /// </summary>
        public async Task<Models.Accounting.Account> CreateAccountAsync(Guid companyId, Models.Accounting.Account account)
        {
            // Builds the body by hand with snake_case keys. A null Name or Details becomes "", so
            // the server receives an empty string rather than null. Account properties other than
            // these four keys are not sent. The company id appears both in the URL and under
            // "company".
            var data = new Dictionary<string, object>
            {
                { "company", companyId },
                { "name", account.Name ?? "" },
                { "details", account.Details ?? "" },
                { "current_balance", account.CurrentBalance }
            };
            return await PostAsync<Models.Accounting.Account>($"companies/{companyId}/accounts/", data);
        }

        /// <summary>
        /// Обновить счет
        /// </summary>
        public async Task<Models.Accounting.Account> UpdateAccountAsync(Guid companyId, Guid accountId, Models.Accounting.Account account)
        {
            // This sends the whole Account model. Create, by contrast, sends only four hand-picked
            // keys.
            return await PatchAsync<Models.Accounting.Account>($"companies/{companyId}/accounts/{accountId}/", account);
        }

        /// <summary>
        /// Удалить счет
        /// </summary>
        public async Task DeleteAccountAsync(Guid companyId, Guid accountId)
        {
            var response = await _httpClient.DeleteAsync($"/api/v1/companies/{companyId}/accounts/{accountId}/");

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        /// <summary>
        /// Получить остатки по всем счетам
        /// </summary>
        public async Task<List<Models.Accounting.AccountBalance>> GetAccountBalancesAsync(Guid companyId)
        {
            // Balances are read as a plain JSON array, not through DeserializeListOrPaginated. A
            // body of the JSON literal null yields an empty list through the ?? fallback.
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/accounts/balances/");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return JsonSerializer.Deserialize<List<Models.Accounting.AccountBalance>>(content, JsonOptions) ?? new();
        }

        /// <summary>
        /// Получить список контрагентов компании
        /// </summary>
        public async Task<List<Models.Accounting.Counterparty>> GetCounterpartiesAsync(Guid companyId)
        {
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/counterparties/");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return DeserializeListOrPaginated<Models.Accounting.Counterparty>(content, JsonOptions);
        }

        public async Task<Models.Accounting.CounterpartyUsage> GetCounterpartyUsageAsync(Guid companyId, Guid counterpartyId)
        {
            // Goes through the GetAsync helper with the short relative path. GetIncomeAsync and
            // GetTransferAsync instead pass the /api/v1/ prefix themselves.
            return await GetAsync<Models.Accounting.CounterpartyUsage>($"companies/{companyId}/counterparties/{counterpartyId}/usage/");
        }

        /// <summary>
        /// Создать контрагента
        /// </summary>
        public async Task<Models.Accounting.Counterparty> CreateCounterpartyAsync(Guid companyId, Models.Accounting.Counterparty counterparty)
        {
            // Every nullable string becomes "" before sending. "client" is added only when
            // ClientId has a value, so a create without a client leaves the key out entirely, for
            // seven keys instead of eight.
            var data = new Dictionary<string, object>
            {
                { "company", companyId },
                { "name", counterparty.Name ?? "" },
                { "inn", counterparty.Inn ?? "" },
                { "kpp", counterparty.Kpp ?? "" },
                { "phone", counterparty.Phone ?? "" },
                { "contact_person", counterparty.ContactPerson ?? "" },
                { "details", counterparty.Details ?? "" }
            };
            
            if (counterparty.ClientId.HasValue)
            {
                data["client"] = counterparty.ClientId.Value;
            }

            return await PostAsync<Models.Accounting.Counterparty>($"companies/{companyId}/counterparties/", data);
        }

        /// <summary>
        /// Обновить контрагента
        /// </summary>
        public async Task<Models.Accounting.Counterparty> UpdateCounterpartyAsync(Guid companyId, Guid counterpartyId, Models.Accounting.Counterparty counterparty)
        {
            // This uses the same key set and null-to-"" mapping as create. It is sent with PUT,
            // which by HTTP semantics replaces the whole resource, so a field left null on the
            // model overwrites the stored value with "".
            var data = new Dictionary<string, object>
            {
                { "company", companyId },
                { "name", counterparty.Name ?? "" },
                { "inn", counterparty.Inn ?? "" },
                { "kpp", counterparty.Kpp ?? "" },
                { "phone", counterparty.Phone ?? "" },
                { "contact_person", counterparty.ContactPerson ?? "" },
                { "details", counterparty.Details ?? "" }
            };
            
            if (counterparty.ClientId.HasValue)
            {
                data["client"] = counterparty.ClientId.Value;
            }
            else
            {
                // Unlike create, the key is set to null rather than left out, so the update body
                // always has all eight keys and can carry an explicit empty client.
                data["client"] = null;
            }

            // The body is serialized and sent here instead of through the PatchAsync helper,
            // because this update uses PUT while the other updates use PATCH.
            var content = JsonSerializer.Serialize(data, JsonOptions);
            var response = await _httpClient.PutAsync($"/api/v1/companies/{companyId}/counterparties/{counterpartyId}/", 
                new StringContent(content, Encoding.UTF8, "application/json"));
            
            var respContent = await response.Content.ReadAsStringAsync();
            
            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {respContent}");

            // A JSON null body would deserialize to null despite the non-nullable return type.
            return JsonSerializer.Deserialize<Models.Accounting.Counterparty>(respContent, JsonOptions);
        }

        /// <summary>
        /// Удалить контрагента
        /// </summary>
        public async Task DeleteCounterpartyAsync(Guid companyId, Guid counterpartyId)
        {
            var response = await _httpClient.DeleteAsync($"/api/v1/companies/{companyId}/counterparties/{counterpartyId}/");
            
            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        /// <summary>
        /// Получить список статей доходов компании
        /// </summary>
        public async Task<List<Models.Accounting.IncomeArticle>> GetIncomeArticlesAsync(Guid companyId)
        {
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/income-articles/");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            // Income articles come through the same list-or-paginated reader as the other lists.
            return DeserializeListOrPaginated<Models.Accounting.IncomeArticle>(content, JsonOptions);
        }

        /// <summary>
        /// Создать статью дохода
        /// </summary>
        public async Task<Models.Accounting.IncomeArticle> CreateIncomeArticleAsync(Guid companyId, Models.Accounting.IncomeArticleDto article)
        {
            // The company is carried three ways: in the DTO, in the path segment, and through
            // AddCompanyId.
            article.CompanyId = companyId;
            var endpoint = AddCompanyId($"companies/{companyId}/income-articles/", companyId);
            return await PostAsync<Models.Accounting.IncomeArticle>(endpoint, article);
        }

        /// <summary>
        /// Обновить статью дохода
        /// </summary>
        public async Task<Models.Accounting.IncomeArticle> UpdateIncomeArticleAsync(Guid companyId, Guid articleId, Models.Accounting.IncomeArticleDto article)
        {
            // Unlike create, the DTO's CompanyId is not set here, so the body carries whatever the
            // caller left in it. The path is passed in full, with the /api/v1/ prefix and
            // company_id written inline.
            return await PatchAsync<Models.Accounting.IncomeArticle>($"/api/v1/companies/{companyId}/income-articles/{articleId}/?company_id={companyId}", article);
        }

        /// <summary>
        /// Удалить статью дохода
        /// </summary>
        public async Task DeleteIncomeArticleAsync(Guid companyId, Guid articleId)
        {
            await DeleteAsync($"companies/{companyId}/income-articles/{articleId}/");
        }

        /// <summary>
        /// The expense-article methods mirror the income-article ones, with the expense DTO and the
        /// expense-articles URL segment.
        /// </summary>
        public async Task<List<Models.Accounting.ExpenseArticle>> GetExpenseArticlesAsync(Guid companyId)
        {
            var response = await _httpClient.GetAsync($"/api/v1/companies/{companyId}/expense-articles/");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return DeserializeListOrPaginated<Models.Accounting.ExpenseArticle>(content, JsonOptions);
        }

        public async Task<Models.Accounting.ExpenseArticle> CreateExpenseArticleAsync(Guid companyId, Models.Accounting.ExpenseArticleDto article)
        {
            // Stamps the company into the caller's DTO before sending, as CreateIncomeArticleAsync
            // does.
            article.CompanyId = companyId;
            var endpoint = AddCompanyId($"companies/{companyId}/expense-articles/", companyId);
            return await PostAsync<Models.Accounting.ExpenseArticle>(endpoint, article);
        }

        public async Task<Models.Accounting.ExpenseArticle> UpdateExpenseArticleAsync(Guid companyId, Guid articleId, Models.Accounting.ExpenseArticleDto article)
        {
            // As with income articles, the update leaves the DTO's CompanyId untouched and writes
            // company_id into the full path by hand.
            return await PatchAsync<Models.Accounting.ExpenseArticle>($"/api/v1/companies/{companyId}/expense-articles/{articleId}/?company_id={companyId}", article);
        }

        public async Task DeleteExpenseArticleAsync(Guid companyId, Guid articleId)
        {
            await DeleteAsync($"companies/{companyId}/expense-articles/{articleId}/");
        }

        /// <summary>
        /// Получить список расходов компании с фильтрами
        /// </summary>
        public async Task<List<Models.Accounting.Expense>> GetExpensesAsync(
            Guid companyId,
            DateTime? dateFrom = null,
            DateTime? dateTo = null,
            Guid? clientId = null,
            Guid? constructionObjectId = null,
            Guid? estimateId = null,
            bool? requiresApproval = null)
        {
            // Builds the same filter query as GetIncomesAsync, plus requires_approval when it is
            // set.
            var endpoint = AddCompanyId("accounting/expenses/", companyId);

            if (dateFrom.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_from={dateFrom.Value:yyyy-MM-dd}";
            if (dateTo.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_to={dateTo.Value:yyyy-MM-dd}";
            if (clientId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"client_id={clientId.Value}";
            if (constructionObjectId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"construction_object_id={constructionObjectId.Value}";
            if (estimateId.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"estimate_id={estimateId.Value}";
            // The bool is written as lowercase true or false by hand, because interpolating it
            // directly would give "True" or "False".
            if (requiresApproval.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"requires_approval={(requiresApproval.Value ? "true" : "false")}";

            var fullUrl = $"/api/v1/{endpoint}";
            var response = await _httpClient.GetAsync(fullUrl);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return DeserializeListOrPaginated<Models.Accounting.Expense>(content, JsonOptions);
        }

        /// <summary>
        /// Создать новый расход
        /// </summary>
        public async Task<Models.Accounting.Expense> CreateExpenseAsync(Guid companyId, Models.Accounting.ExpenseCreateDto expense)
        {
            expense.CompanyId = companyId;
            // Company is set in the DTO and also added to the URL through AddCompanyId, matching
            // CreateIncomeAsync.
            var endpoint = AddCompanyId("accounting/expenses/", companyId);
            return await PostAsync<Models.Accounting.Expense>(endpoint, expense);
        }

        /// <summary>
        /// Обновить расход
        /// </summary>
        public async Task<Models.Accounting.Expense> UpdateExpenseAsync(Guid companyId, Guid expenseId, Models.Accounting.ExpenseCreateDto expense)
        {
            expense.CompanyId = companyId;
            // Like UpdateIncomeAsync, the URL has no company_id, so the company travels only in
            // the body. This one goes through the PatchAsync helper, not PatchJsonOptions.
            var endpoint = $"accounting/expenses/{expenseId}/";
            return await PatchAsync<Models.Accounting.Expense>(endpoint, expense);
        }

        /// <summary>
        /// Удалить расход
        /// </summary>
        public async Task DeleteExpenseAsync(Guid companyId, Guid expenseId)
        {
            var response = await _httpClient.DeleteAsync($"/api/v1/accounting/expenses/{expenseId}/?company_id={companyId}");

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        /// <summary>
        /// Одобрить расход (POST approve)
        /// </summary>
        public async Task<Models.Accounting.Expense> ApproveExpenseAsync(Guid companyId, Guid expenseId)
        {
            // A POST with no body to the approve action. The reply is deserialized as the Expense,
            // so callers get the record as the server holds it after approval.
            var response = await _httpClient.PostAsync($"/api/v1/accounting/expenses/{expenseId}/approve/?company_id={companyId}", null);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return JsonSerializer.Deserialize<Models.Accounting.Expense>(content, JsonOptions);
        }

        /// <summary>
        /// Получить список внутренних переводов
        /// </summary>
        public async Task<List<Models.Accounting.Transfer>> GetTransfersAsync(
            Guid companyId,
            DateTime? dateFrom = null,
            DateTime? dateTo = null)
        {
            // Transfers accept only the two date filters, and they are appended with the same "?"
            // or "&" choice as the other list methods.
            var endpoint = AddCompanyId("accounting/transfers/", companyId);

            if (dateFrom.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_from={dateFrom.Value:yyyy-MM-dd}";
            if (dateTo.HasValue)
                endpoint += (endpoint.Contains("?") ? "&" : "?") + $"date_to={dateTo.Value:yyyy-MM-dd}";

            var response = await _httpClient.GetAsync($"/api/v1/{endpoint}");
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return DeserializeListOrPaginated<Models.Accounting.Transfer>(content, JsonOptions);
        }

        /// <summary>
        /// Создать новый перевод между счетами
        /// </summary>
        public async Task<Models.Accounting.Transfer> CreateTransferAsync(Guid companyId, Models.Accounting.TransferCreateDto transfer)
        {
            // The DTO is mutated before sending, and company id goes both into the body and
            // through AddCompanyId.
            transfer.CompanyId = companyId;
            var endpoint = AddCompanyId("accounting/transfers/", companyId);
            return await PostAsync<Models.Accounting.Transfer>(endpoint, transfer);
        }

        /// <summary>
        /// Обновить существующий перевод
        /// </summary>
        public async Task<Models.Accounting.Transfer> UpdateTransferAsync(Guid companyId, Guid transferId, Models.Accounting.TransferCreateDto transfer)
        {
            transfer.CompanyId = companyId;
            // As with the other updates, only the body carries the company here.
            var endpoint = $"accounting/transfers/{transferId}/";
            return await PatchAsync<Models.Accounting.Transfer>(endpoint, transfer);
        }

        public async Task<Models.Accounting.Transfer?> GetTransferAsync(Guid companyId, Guid transferId)
        {
            // This passes the full /api/v1/ path with company_id inline to GetAsync, like
            // GetIncomeAsync.
            var endpoint = $"/api/v1/accounting/transfers/{transferId}/?company_id={companyId}";
            return await GetAsync<Models.Accounting.Transfer>(endpoint);
        }

        /// <summary>
        /// Удалить перевод
        /// </summary>
        public async Task DeleteTransferAsync(Guid companyId, Guid transferId)
        {
            // Only failures read the response body.
            var response = await _httpClient.DeleteAsync($"/api/v1/accounting/transfers/{transferId}/?company_id={companyId}");

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        /// <summary>
        /// Получить расчет по смете для бухгалтерии (маржинальность)
        /// GET /api/v1/estimates/{estimate_id}/accounting/?company_id=
        /// </summary>
        public async Task<Models.Accounting.AccountingEstimate?> GetEstimateAccountingAsync(Guid companyId, Guid estimateId)
        {
            var endpoint = $"/api/v1/estimates/{estimateId}/accounting/?company_id={companyId}";
            var resp = await _httpClient.GetAsync(endpoint);
            var content = await resp.Content.ReadAsStringAsync();
            if (!resp.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {resp.StatusCode} - {content}");

            // A JSON null body yields null, which matches the nullable return type.
            return JsonSerializer.Deserialize<Models.Accounting.AccountingEstimate>(content, JsonOptions);
        }

        // ==================== ДОКУМЕНТЫ СМЕТЫ ====================

        public async Task<List<Models.Accounting.EstimateDocument>> GetEstimateDocumentsAsync(Guid companyId, Guid estimateId)
        {
            // Documents are read as a plain JSON array, not through DeserializeListOrPaginated. A
            // JSON null body gives an empty list.
            var endpoint = $"/api/v1/estimates/{estimateId}/documents/?company_id={companyId}";
            var response = await _httpClient.GetAsync(endpoint);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return JsonSerializer.Deserialize<List<Models.Accounting.EstimateDocument>>(content, JsonOptions) ?? new();
        }

        public async Task<Models.Accounting.EstimateDocument?> UploadEstimateDocumentAsync(Guid companyId, Guid estimateId, string documentType, string filePath)
        {
            using var form = new MultipartFormDataContent();
            // A null documentType falls back to "additional" and is sent as the "type" form field.
            form.Add(new StringContent(documentType ?? "additional"), "type");

            // The whole file is loaded into memory through the shared-access reader before the
            // form is sent. Unlike MoveEstimateToWorkAsync, there is no up-front existence check,
            // so a missing file surfaces as the FileStream exception.
            var fileContent = new ByteArrayContent(await ReadFileBytesWithSharedAccessAsync(filePath));
            // Every upload is labelled application/octet-stream whatever its real type, so only
            // the file name's extension hints at the format.
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            // Path.GetFileName strips directories, so only the bare file name reaches the server.
            form.Add(fileContent, "file", Path.GetFileName(filePath));

            var endpoint = $"/api/v1/estimates/{estimateId}/documents/?company_id={companyId}";
            // The form's using disposes it at method end, and disposing a MultipartFormDataContent
            // also disposes the parts added to it.
            var response = await _httpClient.PostAsync(endpoint, form);
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

            return JsonSerializer.Deserialize<Models.Accounting.EstimateDocument>(content, JsonOptions);
        }

        public async Task DeleteEstimateDocumentAsync(Guid companyId, Guid estimateId, Guid documentId)
        {
            var endpoint = $"/api/v1/estimates/{estimateId}/documents/{documentId}/?company_id={companyId}";
            var response = await _httpClient.DeleteAsync(endpoint);

            if (!response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }
        }

        public async Task<Models.Estimates.Estimate?> MoveEstimateToWorkAsync(Guid companyId, Guid estimateId, string signedEstimateFilePath, string? comment = null)
        {
            // The checks run before anything is read or sent. IsNullOrWhiteSpace means a path made
            // only of spaces also throws ArgumentNullException, and a path to a missing file
            // throws FileNotFoundException.
            if (string.IsNullOrWhiteSpace(signedEstimateFilePath))
                throw new ArgumentNullException(nameof(signedEstimateFilePath));
            if (!File.Exists(signedEstimateFilePath))
                throw new FileNotFoundException("Файл подписанной сметы не найден", signedEstimateFilePath);

            // The company_id is attached through AddCompanyId, and the /api/v1/ prefix is added at
            // the send below.
            var endpoint = AddCompanyId($"estimates/{estimateId}/move_to_work/", companyId);

            using var form = new MultipartFormDataContent();
            var fileName = Path.GetFileName(signedEstimateFilePath);
            var fileContent = new ByteArrayContent(await ReadFileBytesWithSharedAccessAsync(signedEstimateFilePath));
            fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            form.Add(fileContent, "file", fileName);
            // comment is added only when it has visible text. For a null, empty or whitespace-only
            // comment, the form has no "comment" field at all.
            if (!string.IsNullOrWhiteSpace(comment))
                form.Add(new StringContent(comment), "comment");

            var resp = await _httpClient.PostAsync($"/api/v1/{endpoint}", form);
            var content = await resp.Content.ReadAsStringAsync();
            if (!resp.IsSuccessStatusCode)
                throw new HttpRequestException($"API request failed: {resp.StatusCode} - {content}");

            var estimate = JsonSerializer.Deserialize<Models.Estimates.Estimate>(content, JsonOptions);
            // The signature allows null, but a null result throws InvalidOperationException, so
            // callers get either an Estimate or an exception.
            if (estimate == null)
                throw new InvalidOperationException("Не удалось десериализовать Estimate из move_to_work");
            return estimate;
        }
        /// <summary>
        /// Reads a whole file into a byte array. FileShare.ReadWrite | FileShare.Delete lets the
        /// open succeed while another process has the file open for writing or deletion, as long as
        /// that process shares read access. The bytes are whatever the file held during the copy.
        /// ToArray copies the MemoryStream buffer, so a file briefly occupies memory about twice. A
        /// missing file throws from the FileStream constructor.
        /// </summary>
        private static async Task<byte[]> ReadFileBytesWithSharedAccessAsync(string filePath)
        {
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory);
            return memory.ToArray();
        }

        public async Task<Models.Estimates.Estimate?> ApproveEstimateWorkAsync(Guid companyId, Guid estimateId)
        {
            // Posts a null payload through the PostAsync helper to the approve_work action on the
            // company-scoped path.
            var endpoint = AddCompanyId($"estimates/{estimateId}/approve_work/", companyId);
            var est = await PostAsync<Models.Estimates.Estimate>(endpoint, null);
            // As in MoveEstimateToWorkAsync, an empty result is turned into
            // InvalidOperationException rather than returned as null.
            if (est == null)
                throw new InvalidOperationException("approve_work вернул пустой ответ");
            return est;
        }
    }
}
