/*
 * Sends estimate edits to the backend, fetches an estimate's item diff, drives the fund request
 * workflow (listing, creating, access, bill documents, approval actions, payment marking) and
 * reads the client history feed. Outgoing JSON is built from dictionaries for estimates and from
 * anonymous objects for fund request actions. Responses whose shape can vary are read by hand with
 * JsonDocument, so a missing property falls back to a default instead of failing the whole call.
 * Some methods call _httpClient directly with the full /api/v1 path and throw HttpRequestException
 * with the status and body; the others pass a path without that prefix to the GetAsync, PostAsync,
 * PatchAsync and DeleteAsync helpers. Every estimate and fund request URL carries company_id in
 * the query string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Linq;
using IxneNia.Models.Estimates;
using IxneNia.Models.Accounting;
using IxneNia.Models.History;
using System.IO;

namespace IxneNia.Services;

public partial class ApiClient : IApiClient, IDisposable
{
    /// <summary>
    /// Обновление существующей сметы
    /// </summary>
    public async Task<Estimate> UpdateEstimateAsync(Guid companyId, Guid estimateId, Estimate estimate)
    {
        // The same body builder is used for create and update, so both send identical field names
        // and status strings.
        var dtoDict = BuildEstimateDto(companyId, estimate);

        var jsonContent = new StringContent(
            JsonSerializer.Serialize(dtoDict, JsonOptions), Encoding.UTF8, "application/json");

        var url = $"/api/v1/estimates/{estimateId}/?company_id={companyId}";

        // The body is read before the status is checked so that a failure can put the server's
        // text into the exception.
        var response = await _httpClient.PutAsync(url, jsonContent);
        var responseText = await response.Content.ReadAsStringAsync();

        if (response.IsSuccessStatusCode)
        {
            Estimate? updatedEstimate;
            try
            {
                // If the response is not valid JSON for an Estimate, the catch falls back to the
                // estimate that was sent and stamps the route id on it.
                updatedEstimate = JsonSerializer.Deserialize<Estimate>(responseText, JsonOptions);
            }
            catch (JsonException)
            {
                updatedEstimate = estimate;
                updatedEstimate.Id = estimateId;
            }

            // The reference check skips the fallback object, which already holds the local
            // construction object id. Parsing the text again here is safe because deserialization
            // has just succeeded on it.
            if (updatedEstimate != null && !ReferenceEquals(updatedEstimate, estimate))
            {
                // Copy construction_object from raw JSON
                using var doc = JsonDocument.Parse(responseText);
                var root = doc.RootElement;
                if (root.TryGetProperty("construction_object", out var constructionObjectEl))
                {
                    // construction_object may come back as a bare id string or as an expanded
                    // object with an id. Example: "construction_object": {"id": "…"} takes the
                    // second branch. A JSON null matches neither branch and leaves the
                    // deserialized value in place.
                    if (constructionObjectEl.ValueKind == JsonValueKind.String)
                    {
                        if (Guid.TryParse(constructionObjectEl.GetString(), out var parsedId))
                            updatedEstimate.ConstructionObjectId = parsedId;
                    }
                    else if (constructionObjectEl.ValueKind == JsonValueKind.Object
                             && constructionObjectEl.TryGetProperty("id", out var idEl)
                             && Guid.TryParse(idEl.GetString(), out var nestedId))
                    {
                        updatedEstimate.ConstructionObjectId = nestedId;
                    }
                }
                // If API didn't return construction_object, keep what we had locally
                if (updatedEstimate.ConstructionObjectId == Guid.Empty && estimate.ConstructionObjectId != Guid.Empty)
                {
                    // For example, if the server returns no object id and the local estimate had
                    // one, the local id is copied over. This way a save never clears the link on
                    // the client side.
                    updatedEstimate.ConstructionObjectId = estimate.ConstructionObjectId;
                }
            }
            // The returned instance is either the server's copy or, when parsing failed, the
            // caller's own estimate object with its Id changed.
            return updatedEstimate!;
        }

        throw new HttpRequestException($"API request failed: {response.StatusCode} - {responseText}");
    }

    /// <summary>
    /// The estimate body that the create and update calls send.
    /// </summary>
    private static Dictionary<string, object> BuildEstimateDto(Guid companyId, Estimate estimate)
    {
        // Maps the client's enum to the API's status strings. A status missing from this map is
        // sent as "draft" through GetValueOrDefault below.
        var statusMap = new Dictionary<EstimateStatus, string>
        {
            { EstimateStatus.Черновик, "draft" },
            { EstimateStatus.ВРаботе, "active" },
            { EstimateStatus.НаПодтверждении, "in_work_pending" },
            { EstimateStatus.НаДоработку, "needs_revision" },
            { EstimateStatus.Завершенная, "completed" },
            { EstimateStatus.НеАктуальная, "archived" }
        };

        // When Items is null, itemsDto is null and the "items" key is sent with a null value
        // rather than being left out.
        var itemsDto = estimate.Items?.Select(i =>
        {
            // Null group and category names are replaced with the same placeholder texts that
            // ParseEstimateItemWithDiff uses when it reads them back.
            var dict = new Dictionary<string, object>
            {
                { "name", i.Name },
                { "unit", i.Unit },
                { "quantity", i.Quantity },
                { "price", i.Price },
                { "markup_percent", i.MarkupPercent },
                { "group_name", i.GroupName ?? "Без группы" },
                { "category_name", i.CategoryName ?? "Без вида работ" },
                { "resource_type", i.ResourceType ?? "" },
                { "is_deleted", i.IsDeleted },
                { "work_item", i.WorkItemId },
                { "change_state", i.ChangeState.ToString().ToLower() },
                { "changed_fields", i.ChangedFields ?? new Dictionary<string, object>() }
            };
            // New items have an empty Guid and are sent without an id, so only items that already
            // have an id are matched as updates. work_item, by contrast, is always sent for
            // estimate items.
            if (i.Id != Guid.Empty)
                dict["id"] = i.Id;
            return dict;
        }).ToList();

        // Accounting snapshot rows carry fewer fields than estimate items: they have no
        // change_state or changed_fields.
        var accountingItemsDto = estimate.AccountingItemsSnapshot?.Select(i =>
        {
            var dict = new Dictionary<string, object>
            {
                { "name", i.Name },
                { "unit", i.Unit },
                { "quantity", i.Quantity },
                { "price", i.Price },
                { "markup_percent", i.MarkupPercent },
                { "group_name", i.GroupName ?? "Без группы" },
                { "category_name", i.CategoryName ?? "Без вида работ" },
                { "resource_type", i.ResourceType ?? "" },
                { "is_deleted", i.IsDeleted }
            };
            // work_item is nullable here and is added only when it has a value, unlike the
            // estimate items above.
            if (i.WorkItemId.HasValue)
                dict["work_item"] = i.WorkItemId;
            if (i.Id != Guid.Empty)
                dict["id"] = i.Id;
            return dict;
        }).ToList();

        // change_state in the items is the enum name in lower case, for example Modified becomes
        // "modified". This matches the strings that ParseEstimateItemWithDiff maps back.
        var dtoDict = new Dictionary<string, object>
        {
            { "company", companyId },
            { "title", estimate.Title },
            { "status", statusMap.GetValueOrDefault(estimate.Status, "draft") },
            { "estimate_markup_percent", estimate.EstimateMarkupPercent },
            { "unforeseen_expenses_percent", estimate.UnforeseenExpensesPercent },
            { "unforeseen_expenses_amount", estimate.UnforeseenExpensesAmount },
            { "discount_percent", estimate.DiscountPercent },
            { "discount_amount", estimate.DiscountAmount },
            { "has_pending_changes", estimate.HasPendingChanges },
            { "items", itemsDto },
            { "accounting_items_snapshot", accountingItemsDto }
        };

        // objectId возможно, пустой при создании или редактировании сметы объекта
        if (estimate.ConstructionObjectId != Guid.Empty)
            dtoDict["construction_object"] = estimate.ConstructionObjectId;

        // construction_object is left out entirely when it is empty, instead of being sent as an
        // all-zero Guid.
        return dtoDict;
    }

    public async Task DeleteEstimateAsync(Guid companyId, Guid estimateId)
    {
        // An empty id means the estimate was never saved, so no request is sent.
        if (estimateId == Guid.Empty)
            return;

        var response = await _httpClient.DeleteAsync($"/api/v1/estimates/{estimateId}/?company_id={companyId}");
        if (!response.IsSuccessStatusCode)
        {
            var content = await response.Content.ReadAsStringAsync();
            // A 404 counts as already deleted, so deleting an estimate that is gone returns
            // quietly. Any other failure throws with the body text.
            if (response.StatusCode == HttpStatusCode.NotFound)
                return;
            throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
        }
    }

    public async Task<EstimateDiffResponse> GetEstimateItemsWithDiffAsync(Guid companyId, Guid estimateId)
    {
        // The diff is read raw rather than deserialized, so each part of the response can be
        // missing without failing the others.
        var response = await _httpClient.GetAsync($"/api/v1/estimates/{estimateId}/items_with_diff/?company_id={companyId}");
        var content = await response.Content.ReadAsStringAsync();
        
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");

        using var doc = JsonDocument.Parse(content);
        var root = doc.RootElement;
        
        var result = new EstimateDiffResponse();
        
        // Summary
        if (root.TryGetProperty("summary", out var summaryEl))
        {
            // Each missing count reads as 0, and a missing has_changes reads as false.
            result.Summary = new DiffSummary
            {
                Total = summaryEl.TryGetProperty("total", out var t) ? t.GetInt32() : 0,
                Added = summaryEl.TryGetProperty("added", out var a) ? a.GetInt32() : 0,
                Modified = summaryEl.TryGetProperty("modified", out var m) ? m.GetInt32() : 0,
                Deleted = summaryEl.TryGetProperty("deleted", out var d) ? d.GetInt32() : 0,
                Unchanged = summaryEl.TryGetProperty("unchanged", out var u) ? u.GetInt32() : 0,
                HasChanges = summaryEl.TryGetProperty("has_changes", out var hc) && hc.GetBoolean()
            };
        }
        
        // Status & flag
        if (root.TryGetProperty("status", out var statusEl))
            result.Status = statusEl.GetString() ?? "";
        // has_pending_changes is applied only when it is a real boolean. A null or any other kind
        // leaves the default on the result.
        if (root.TryGetProperty("has_pending_changes", out var phc))
        {
            if (phc.ValueKind == JsonValueKind.True || phc.ValueKind == JsonValueKind.False)
                result.HasPendingChanges = phc.GetBoolean();
        }
        
        // Items
        if (root.TryGetProperty("items", out var itemsEl) && itemsEl.ValueKind == JsonValueKind.Array)
        {
            // Each item is parsed on its own. An item that throws is dropped, so one malformed row
            // does not lose the whole list.
            foreach (var itemEl in itemsEl.EnumerateArray())
            {
                try
                {
                    // The estimate id comes from the request, not from the item JSON, so every
                    // parsed item is tied to the estimate that was asked for.
                    var item = ParseEstimateItemWithDiff(itemEl, estimateId);
                    result.Items.Add(item);
                }
                catch (Exception)
                {
                    // Skip invalid items
                }
            }
        }
        
        return result;
    }

    /// <summary>
    /// Builds an EstimateItem one property at a time. Absent properties keep the defaults from the
    /// EstimateItem initializer, apart from EstimateId, which is set here.
    /// </summary>
    private EstimateItem ParseEstimateItemWithDiff(JsonElement itemEl, Guid estimateId)
    {
        var item = new EstimateItem { EstimateId = estimateId };

        // The id is taken only when it is a string that parses as a Guid; otherwise the item keeps
        // its default id.
        if (itemEl.TryGetProperty("id", out var idEl)
            && idEl.ValueKind == JsonValueKind.String
            && Guid.TryParse(idEl.GetString(), out var parsedId))
        {
            item.Id = parsedId;
        }
        if (itemEl.TryGetProperty("name", out var nameEl))
            item.Name = nameEl.GetString() ?? "";
        if (itemEl.TryGetProperty("unit", out var unitEl))
            item.Unit = unitEl.GetString() ?? "";
        if (itemEl.TryGetProperty("quantity", out var quantityEl))
        {
            // The boolean returned by TryReadDecimal is not checked. When the property is present,
            // the field takes whatever value was written to the out parameter.
            TryReadDecimal(quantityEl, out var quantity);
            item.Quantity = quantity;
        }
        if (itemEl.TryGetProperty("price", out var priceEl))
        {
            TryReadDecimal(priceEl, out var price);
            item.Price = price;
        }
        if (itemEl.TryGetProperty("markup_percent", out var markupEl))
        {
            TryReadDecimal(markupEl, out var markup);
            item.MarkupPercent = markup;
        }
        if (itemEl.TryGetProperty("category_markup_percent", out var categoryMarkupEl))
        {
            TryReadDecimal(categoryMarkupEl, out var categoryMarkup);
            item.CategoryMarkupPercent = categoryMarkup;
        }
        if (itemEl.TryGetProperty("group_markup_percent", out var groupMarkupEl))
        {
            TryReadDecimal(groupMarkupEl, out var groupMarkup);
            item.GroupMarkupPercent = groupMarkup;
        }
        if (itemEl.TryGetProperty("group_name", out var groupEl))
            item.GroupName = groupEl.GetString() ?? "Без группы";
        if (itemEl.TryGetProperty("category_name", out var categoryEl))
            item.CategoryName = categoryEl.GetString() ?? "Без вида работ";
        if (itemEl.TryGetProperty("resource_type", out var resourceEl))
            item.ResourceType = resourceEl.GetString() ?? "";
        if (itemEl.TryGetProperty("change_state", out var stateEl))
        {
            // Any string other than the three known states, including null, maps to Unchanged.
            item.ChangeState = stateEl.GetString() switch
            {
                "added" => ItemChangeState.Added,
                "modified" => ItemChangeState.Modified,
                "deleted" => ItemChangeState.Deleted,
                _ => ItemChangeState.Unchanged
            };
        }
        if (itemEl.TryGetProperty("is_deleted", out var deletedEl))
            item.IsDeleted = deletedEl.GetBoolean();
        if (itemEl.TryGetProperty("changed_fields", out var fieldsEl) && fieldsEl.ValueKind == JsonValueKind.Object)
        {
            // A present changed_fields object replaces any existing dictionary. Entries whose
            // value ChangedFieldValue turns into null are left out, so a null marks a field that
            // is not kept.
            item.ChangedFields = new Dictionary<string, object>();
            foreach (var field in fieldsEl.EnumerateObject())
            {
                object? value = EstimateItem.ChangedFieldValue(field.Value);
                if (value != null)
                    item.ChangedFields[field.Name] = value;
            }
        }

        return item;
    }

    #region Fund Requests

    public async Task<List<FundRequest>> GetFundRequestsAsync(
        Guid companyId,
        FundRequestStatus? status = null,
        int? offset = null,
        int? limit = null,
        string? search = null,
        DateTime? dateFrom = null,
        DateTime? dateTo = null)
    {
        // Each filter is appended only when given. The status goes out under the name bill_status
        // as the enum member name, because interpolation calls the enum's ToString.
        var url = $"fund_requests/?company_id={companyId}";
        if (status.HasValue)
            url += $"&bill_status={status.Value}";
        if (offset.HasValue)
            url += $"&offset={offset.Value}";
        if (limit.HasValue)
            url += $"&limit={limit.Value}";
        if (!string.IsNullOrEmpty(search))
            url += $"&search={Uri.EscapeDataString(search)}";
        if (dateFrom.HasValue)
            url += $"&date_from={dateFrom.Value:yyyy-MM-dd}";
        if (dateTo.HasValue)
            url += $"&date_to={dateTo.Value:yyyy-MM-dd}";

        // The body is fetched as text and passed to DeserializeListOrPaginated rather than
        // deserialized straight into a list.
        var raw = await GetAsync<string>(url);
        return DeserializeListOrPaginated<FundRequest>(raw, JsonOptions);
    }

    public Task<FundRequest> GetFundRequestAsync(Guid companyId, Guid requestId)
        => GetAsync<FundRequest>($"fund_requests/{requestId}/?company_id={companyId}");

    public async Task<FundRequest> CreateFundRequestAsync(Guid companyId, FundRequestCreateDto dto)
    {
        // Validation runs before the POST, so an invalid dto throws without any request being
        // sent.
        dto.ValidateOrThrow();
        return await PostAsync<FundRequest>($"fund_requests/?company_id={companyId}", dto);
    }

    /// <summary>
    /// Updates use PATCH through the helper, so the dto is sent as given.
    /// </summary>
    public async Task<FundRequest> UpdateFundRequestAsync(Guid companyId, Guid requestId, FundRequestUpdateDto dto)
        => await PatchAsync<FundRequest>($"fund_requests/{requestId}/?company_id={companyId}", dto);

    public async Task DeleteFundRequestAsync(Guid companyId, Guid requestId, Guid? billId = null)
    {
        var url = $"fund_requests/{requestId}/?company_id={companyId}";
        // bill_id is added only when a bill is named. Without it the request targets the fund
        // request alone.
        if (billId.HasValue)
            url += $"&bill_id={billId.Value}";
        await DeleteAsync(url);
    }

    public Task<List<FundRequestAccessDto>> GetFundRequestAccessAsync(Guid companyId, Guid requestId)
        => GetAsync<List<FundRequestAccessDto>>($"fund_requests/{requestId}/access/?company_id={companyId}");

    public Task<List<FundRequestAccessDto>> AddFundRequestAccessAsync(Guid companyId, Guid requestId, Guid userId)
        => PostAsync<List<FundRequestAccessDto>>($"fund_requests/{requestId}/access/?company_id={companyId}",
            new { user = userId });

    public async Task<List<FundRequestAccessDto>> DeleteFundRequestAccessAsync(Guid companyId, Guid requestId, Guid userId)
    {
        // This call uses the client directly and returns the access list that the server sends
        // back after removing the user. A body that deserializes to null becomes an empty list.
        var response = await _httpClient.DeleteAsync($"/api/v1/fund_requests/{requestId}/access/{userId}/?company_id={companyId}");
        var content = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
        return JsonSerializer.Deserialize<List<FundRequestAccessDto>>(content, JsonOptions) ?? new();
    }

    public async Task<FundRequestBill> UploadFundRequestBillDocumentsAsync(
        Guid companyId,
        Guid requestId,
        Guid billId,
        IEnumerable<string> filePaths,
        string docKind = "invoice")
    {
        // Blank paths are dropped first. A null or all-blank set throws before any file is read.
        var files = (filePaths ?? Enumerable.Empty<string>()).Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        if (files.Count == 0)
            throw new ArgumentException("Не выбраны файлы для загрузки.");

        // The document kind goes in the query string and is escaped, with invoice as the default.
        var url = $"/api/v1/fund_requests/{requestId}/bills/{billId}/documents/?company_id={companyId}&kind={Uri.EscapeDataString(docKind)}";

        using var form = new MultipartFormDataContent();
        foreach (var path in files)
        {
            // Each file is checked just before it is read, so a missing file throws before the
            // upload request is sent.
            if (!File.Exists(path))
                throw new FileNotFoundException("Файл не найден", path);

            // Every file is read fully into memory. All parts share the form name "files" and
            // carry only the file name, without the directory.
            var bytes = await File.ReadAllBytesAsync(path);
            var content = new ByteArrayContent(bytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            form.Add(content, "files", Path.GetFileName(path));
        }

        var resp = await _httpClient.PostAsync(url, form);
        var text = await resp.Content.ReadAsStringAsync();
        if (!resp.IsSuccessStatusCode)
            throw new HttpRequestException($"UploadFundRequestBillDocuments failed: {resp.StatusCode} - {text}");

        // The server's updated bill is returned, deserialized with the shared JsonOptions.
        return JsonSerializer.Deserialize<FundRequestBill>(text, JsonOptions);
    }

    public async Task<byte[]> DownloadFundRequestDocumentAsync(Guid companyId, Guid documentId)
    {
        var url = $"/api/v1/accounting/fund-request-documents/{documentId}/download/?company_id={companyId}";
        var resp = await _httpClient.GetAsync(url);
        // The body is read as text only on failure, to put the server's message into the
        // exception; on success the raw bytes are returned unchanged.
        if (!resp.IsSuccessStatusCode)
        {
            var text = await resp.Content.ReadAsStringAsync();
            throw new HttpRequestException($"DownloadFundRequestDocument failed: {resp.StatusCode} - {text}");
        }
        return await resp.Content.ReadAsByteArrayAsync();
    }

    public async Task<FundRequest> ApproveFundRequestAsync(Guid companyId, Guid requestId, Guid billId)
    {
        // Approve, reject, revision and resubmit each post the bill id as "bill". Reject and
        // revision also carry an optional comment.
        var dto = new { bill = billId };
        return await PostAsync<FundRequest>($"fund_requests/{requestId}/approve/?company_id={companyId}", dto);
    }

    public async Task<FundRequest> RejectFundRequestAsync(Guid companyId, Guid requestId, Guid billId, string? comment = null)
    {
        var dto = new { bill = billId, comment };
        return await PostAsync<FundRequest>($"fund_requests/{requestId}/reject/?company_id={companyId}", dto);
    }

    public async Task<FundRequest> SendFundRequestForRevisionAsync(Guid companyId, Guid requestId, Guid billId, string? comment = null)
    {
        var dto = new { bill = billId, comment };
        return await PostAsync<FundRequest>($"fund_requests/{requestId}/send_for_revision/?company_id={companyId}", dto);
    }

    public async Task<FundRequest> ResubmitFundRequestAsync(Guid companyId, Guid requestId, Guid billId)
    {
        var dto = new { bill = billId };
        return await PostAsync<FundRequest>($"fund_requests/{requestId}/resubmit/?company_id={companyId}", dto);
    }

    public async Task<EstimateBilledSummaryDto> GetEstimateBilledSummaryAsync(Guid companyId, Guid estimateId, Guid? excludeBillId = null)
    {
        // exclude_bill_id is appended only when given, so the summary covers every bill unless the
        // caller names one to leave out.
        var url = $"fund_requests/estimate_billed_summary/?company_id={companyId}&estimate_id={estimateId}";
        if (excludeBillId.HasValue)
            url += $"&exclude_bill_id={excludeBillId.Value}";
        return await GetAsync<EstimateBilledSummaryDto>(url);
    }

    public async Task<FundRequestBill> MarkFundRequestBillPaidAsync(
        Guid companyId,
        Guid requestId,
        Guid billId,
        decimal paidAmount,
        DateTime paidAt,
        Guid accountId,
        string? comment = null,
        Guid? counterpartyId = null,
        IEnumerable<string>? itemIds = null,
        bool isDeferredPayment = false,
        DateTime? deferredPaymentDate = null)
    {
        // Property names are written in the wire's snake_case. paid_at is passed as a DateTime,
        // while the deferred date is turned into a yyyy-MM-dd string, or null when absent.
        var dto = new
        {
            paid_amount = paidAmount,
            paid_at = paidAt,
            account_id = accountId,
            comment,
            counterparty_id = counterpartyId,
            item_ids = itemIds,
            is_deferred_payment = isDeferredPayment,
            deferred_payment_date = deferredPaymentDate?.ToString("yyyy-MM-dd")
        };
        // This URL carries the full /api/v1 path, unlike the relative paths that the other
        // PostAsync calls in this region use.
        var url = $"/api/v1/fund_requests/{requestId}/bills/{billId}/mark_paid/?company_id={companyId}";
        return await PostAsync<FundRequestBill>(url, dto);
    }

    #endregion

    #region Client History

    public async Task<ClientHistoryResponse> GetClientHistoryAsync(
        Guid companyId,
        Guid? clientId = null,
        Guid? constructionObjectId = null,
        Guid? estimateId = null,
        DateTime? dateFrom = null,
        DateTime? dateTo = null,
        string? eventType = null)
    {
        // The base URL comes from AddCompanyId. Each filter below checks for an existing "?" to
        // choose its separator, so the query stays well formed whatever that helper returns.
        var url = AddCompanyId("client-history/", companyId);
        if (clientId.HasValue)
        {
            url += url.Contains("?") ? "&" : "?";
            url += $"client_id={clientId.Value}";
        }
        if (constructionObjectId.HasValue)
        {
            url += url.Contains("?") ? "&" : "?";
            // The construction object filter goes out as object_id.
            url += $"object_id={constructionObjectId.Value}";
        }
        if (estimateId.HasValue)
        {
            url += url.Contains("?") ? "&" : "?";
            url += $"estimate_id={estimateId.Value}";
        }
        if (dateFrom.HasValue)
        {
            url += url.Contains("?") ? "&" : "?";
            url += $"date_from={dateFrom.Value:yyyy-MM-dd}";
        }
        if (dateTo.HasValue)
        {
            url += url.Contains("?") ? "&" : "?";
            url += $"date_to={dateTo.Value:yyyy-MM-dd}";
        }
        // A blank event type or "all" means no filter, so the parameter is left out.
        if (!string.IsNullOrWhiteSpace(eventType) && eventType != "all")
        {
            url += url.Contains("?") ? "&" : "?";
            url += $"event_type={Uri.EscapeDataString(eventType)}";
        }

        // The body is fetched as text and parsed by hand below.
        var raw = await GetAsync<string>(url);
        return ParseClientHistoryResponse(raw);
    }

    private static ClientHistoryResponse ParseClientHistoryResponse(string json)
    {
        var result = new ClientHistoryResponse();
        // A blank body gives an empty response with no types and no events, instead of a parse
        // error.
        if (string.IsNullOrWhiteSpace(json))
            return result;

        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;

        // Only non-blank event type strings are kept.
        if (root.TryGetProperty("event_types", out var typesEl) && typesEl.ValueKind == JsonValueKind.Array)
        {
            foreach (var t in typesEl.EnumerateArray())
            {
                var s = t.GetString();
                if (!string.IsNullOrWhiteSpace(s))
                    result.EventTypes.Add(s);
            }
        }

        // Without an events array, the result is returned holding just the event types that were
        // read.
        if (!root.TryGetProperty("events", out var eventsEl) || eventsEl.ValueKind != JsonValueKind.Array)
            return result;

        foreach (var itemEl in eventsEl.EnumerateArray())
        {
            // Each field is read with a fallback default, so an event with missing properties is
            // still added. Color falls back to "#2f80ed" when absent.
            result.Events.Add(new ClientHistoryEvent
            {
                Id = ReadString(itemEl, "id", ""),
                OccurredAt = ReadDateTime(itemEl, "occurred_at"),
                EventType = ReadString(itemEl, "event_type", ""),
                Title = ReadString(itemEl, "title", ""),
                Description = ReadString(itemEl, "description", ""),
                ActorName = ReadString(itemEl, "actor_name", ""),
                InitiatorName = ReadString(itemEl, "initiator_name", ""),
                PerformerName = ReadString(itemEl, "performer_name", ""),
                ApproverName = ReadString(itemEl, "approver_name", ""),
                TimeLabel = ReadString(itemEl, "time_label", ""),
                ClientId = ReadGuid(itemEl, "client_id"),
                ClientName = ReadString(itemEl, "client_name", ""),
                ConstructionObjectId = ReadGuid(itemEl, "construction_object_id"),
                ConstructionObjectName = ReadString(itemEl, "construction_object_name", ""),
                EstimateId = ReadGuid(itemEl, "estimate_id"),
                EstimateTitle = ReadString(itemEl, "estimate_title", ""),
                FundRequestId = ReadGuid(itemEl, "fund_request_id"),
                FundRequestBillId = ReadGuid(itemEl, "fund_request_bill_id"),
                Amount = ReadDecimal(itemEl, "amount"),
                TargetType = ReadString(itemEl, "target_type", ""),
                TargetId = ReadString(itemEl, "target_id", ""),
                CanOpen = ReadBool(itemEl, "can_open"),
                Icon = ReadString(itemEl, "icon", ""),
                Color = ReadString(itemEl, "color", "#2f80ed")
            });
        }

        // Events keep the order of the server's array; no sorting or filtering is applied here.
        return result;
    }

    #endregion
}
