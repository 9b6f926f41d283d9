/*
 * Loads estimates over HTTP through the class's shared `_httpClient`. `GetEstimateAsync` fetches
 * one estimate and maps its JSON onto an `Estimate` field by field, keeping defaults for anything
 * absent or unparsable. It reads line items from `items_snapshot` if that is an array, otherwise
 * from `items`, and drops any row whose parsing throws. `GetEstimatesByCompanyAsync` lists
 * estimates with optional filters and lets `JsonSerializer` bind them. It returns an empty list on
 * every failure, whereas the single-estimate method throws on a bad status.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using IxneNia.Models.Estimates;

namespace IxneNia.Services;

public partial class ApiClient : IApiClient, IDisposable
{
    /// <summary>
    /// Throws HttpRequestException on any non-success status. The body is read before that check,
    /// so a failed read also surfaces as an exception from this method. Missing fields are skipped
    /// and keep the Estimate defaults.
    /// </summary>
    public async Task<Estimate?> GetEstimateAsync(Guid estimateId, Guid companyId)
    {
        // The company id goes in the query string. The estimate id is a path segment followed by a
        // trailing slash.
        var url = $"/api/v1/estimates/{estimateId}/?company_id={companyId}";
        var response = await _httpClient.GetAsync(url);
        var content = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Failed to load estimate: {response.StatusCode}");
        }

        // `JsonDocument.Parse` throws on a malformed body, and that exception leaves this method
        // uncaught. The `using` disposes the document only at method exit, after every
        // `JsonElement` has been read; elements must not be used after disposal.
        using var document = JsonDocument.Parse(content);
        var root = document.RootElement;
        var estimate = new Estimate();

        // `GetString` returns null for a JSON null, and `Guid.TryParse` then fails, so the default
        // id stays. A non-string, non-null id makes `GetString` throw, and the whole call fails.
        if (root.TryGetProperty("id", out var idNode) &&
            Guid.TryParse(idNode.GetString(), out var idValue))
        {
            estimate.Id = idValue;
        }

        if (root.TryGetProperty("title", out var titleNode))
        {
            estimate.Title = titleNode.GetString() ?? string.Empty;
        }

        if (root.TryGetProperty("status", out var statusNode))
        {
            var statusString = statusNode.GetString();
            // Any unrecognised or null status falls back to the same value as "draft". For
            // example, "cancelled" becomes `EstimateStatus.Черновик`.
            estimate.Status = statusString switch
            {
                "draft" => EstimateStatus.Черновик,
                "active" => EstimateStatus.ВРаботе,
                "in_work_pending" => EstimateStatus.НаПодтверждении,
                "needs_revision" => EstimateStatus.НаДоработку,
                "completed" => EstimateStatus.Завершенная,
                "archived" => EstimateStatus.НеАктуальная,
                _ => EstimateStatus.Черновик
            };
        }

        // Each decimal is assigned only when `TryReadDecimal` returns true, so a value it rejects
        // leaves the `Estimate` default in place.
        if (root.TryGetProperty("estimate_markup_percent", out var estimateMarkupNode) &&
            TryReadDecimal(estimateMarkupNode, out var estimateMarkupValue))
        {
            estimate.EstimateMarkupPercent = estimateMarkupValue;
        }

        if (root.TryGetProperty("unforeseen_expenses_percent", out var unforeseenPercentNode) &&
            TryReadDecimal(unforeseenPercentNode, out var unforeseenPercentValue))
        {
            estimate.UnforeseenExpensesPercent = unforeseenPercentValue;
        }

        if (root.TryGetProperty("unforeseen_expenses_amount", out var unforeseenAmountNode) &&
            TryReadDecimal(unforeseenAmountNode, out var unforeseenAmountValue))
        {
            estimate.UnforeseenExpensesAmount = unforeseenAmountValue;
        }

        if (root.TryGetProperty("discount_percent", out var discountPercentNode) &&
            TryReadDecimal(discountPercentNode, out var discountPercentValue))
        {
            estimate.DiscountPercent = discountPercentValue;
        }

        if (root.TryGetProperty("discount_amount", out var discountAmountNode) &&
            TryReadDecimal(discountAmountNode, out var discountAmountValue))
        {
            estimate.DiscountAmount = discountAmountValue;
        }

        // `DateTime.TryParse` with default styles converts a timestamp that carries an offset or a
        // Z suffix into the machine's local time.
        if (root.TryGetProperty("created_at", out var createdAtNode) &&
            DateTime.TryParse(createdAtNode.GetString(), out var createdAtValue))
        {
            estimate.CreatedAt = createdAtValue;
        }

        // `company` is accepted only as a GUID string. An object form is ignored here, unlike
        // `construction_object` further down.
        if (root.TryGetProperty("company", out var companyNode) &&
            companyNode.ValueKind == JsonValueKind.String &&
            Guid.TryParse(companyNode.GetString(), out var companyIdValue))
        {
            estimate.CompanyId = companyIdValue;
        }

        // `GetInt32` throws if the number has a fraction or exceeds `Int32`, which fails the whole
        // call. The Number check only excludes other kinds.
        if (root.TryGetProperty("items_count", out var itemsCountNode) &&
            itemsCountNode.ValueKind == JsonValueKind.Number)
        {
            estimate.ItemsCount = itemsCountNode.GetInt32();
        }

        // `total_cost` is taken only as a JSON number; a string-encoded amount is skipped.
        // `GetDecimal` throws if the number does not fit a decimal.
        if (root.TryGetProperty("total_cost", out var totalCostNode) &&
            totalCostNode.ValueKind == JsonValueKind.Number)
        {
            estimate.TotalCostValue = totalCostNode.GetDecimal();
        }

        // These nullable strings are assigned directly, so a JSON null stores null. A non-string
        // kind makes `GetString` throw.
        if (root.TryGetProperty("construction_object_name", out var objectNameNode))
        {
            estimate.ConstructionObjectName = objectNameNode.GetString();
        }

        if (root.TryGetProperty("construction_object_address", out var objectAddressNode))
        {
            estimate.ConstructionObjectAddress = objectAddressNode.GetString();
        }

        if (root.TryGetProperty("client_name", out var clientNameNode))
        {
            estimate.ClientName = clientNameNode.GetString();
        }

        if (root.TryGetProperty("client_phone", out var clientPhoneNode))
        {
            estimate.ClientPhone = clientPhoneNode.GetString();
        }

        if (root.TryGetProperty("client_email", out var clientEmailNode))
        {
            estimate.ClientEmail = clientEmailNode.GetString();
        }

        // Two shapes are accepted: a bare GUID string, or a nested object whose `id` holds the
        // GUID string. Any other shape leaves the default.
        if (root.TryGetProperty("construction_object", out var objectIdNode))
        {
            if (objectIdNode.ValueKind == JsonValueKind.String &&
                Guid.TryParse(objectIdNode.GetString(), out var objectIdValue))
            {
                estimate.ConstructionObjectId = objectIdValue;
            }
            else if (objectIdNode.ValueKind == JsonValueKind.Object &&
                     objectIdNode.TryGetProperty("id", out var objectIdInnerNode) &&
                     Guid.TryParse(objectIdInnerNode.GetString(), out var objectIdInnerValue))
            {
                estimate.ConstructionObjectId = objectIdInnerValue;
            }
        }

        // `Items` is reset before any early return, so callers always get a non-null list, empty
        // when no array is present.
        estimate.Items = new List<EstimateItem>();

        var hasItemsArray = root.TryGetProperty("items", out var itemsNode) && itemsNode.ValueKind == JsonValueKind.Array;
        var hasSnapshotItems = root.TryGetProperty("items_snapshot", out var snapshotNode) && snapshotNode.ValueKind == JsonValueKind.Array;

        if (hasSnapshotItems)
        {
            var previewIndex = 0;
            foreach (var preview in snapshotNode.EnumerateArray())
            {
                if (previewIndex++ >= 3)
                    break;

                if (preview.TryGetProperty("name", out var previewNameNode))
                {
                    previewNameNode.GetString();
                }

                if (preview.TryGetProperty("group_name", out var previewGroupNode))
                {
                    previewGroupNode.GetString();
                }

                if (preview.TryGetProperty("category_name", out var previewCategoryNode))
                {
                    previewCategoryNode.GetString();
                }
            }
        }

        // When both arrays exist, the snapshot wins. It is copied into `itemsNode` so that one
        // loop handles either source. If neither is an array, the estimate is returned with an
        // empty `Items`.
        if (hasSnapshotItems)
        {
            itemsNode = snapshotNode;
            hasItemsArray = true;
        }
        else if (!hasItemsArray)
        {
            return estimate;
        }

        foreach (var item in itemsNode.EnumerateArray())
        {
            // Any exception in a row, such as `GetString` on a non-string field, discards only
            // that row. Rows already added stay.
            try
            {
                var estimateItem = new EstimateItem();

                // A string id must be at least 32 characters, so 32 hex digits without hyphens
                // still pass and parse. A shorter string never sets the id. An explicit JSON null
                // sets `Guid.Empty`; other kinds keep the default.
                if (item.TryGetProperty("id", out var idProp))
                {
                    if (idProp.ValueKind == JsonValueKind.String)
                    {
                        var idString = idProp.GetString();
                        if (!string.IsNullOrEmpty(idString) && idString.Length >= 32 &&
                            Guid.TryParse(idString, out var itemIdValue))
                        {
                            estimateItem.Id = itemIdValue;
                        }
                    }
                    else if (idProp.ValueKind == JsonValueKind.Null)
                    {
                        estimateItem.Id = Guid.Empty;
                    }
                }

                if (item.TryGetProperty("name", out var nameProp))
                    estimateItem.Name = nameProp.GetString() ?? "";
                if (item.TryGetProperty("unit", out var unitProp))
                    estimateItem.Unit = unitProp.GetString() ?? "";
                if (item.TryGetProperty("quantity", out var qtyProp))
                {
                    // An unreadable quantity or price is stored as zero rather than keeping the
                    // default. For example, quantity "abc" with a price of 10 gives a 0 quantity.
                    if (!TryReadDecimal(qtyProp, out var qtyValue))
                        qtyValue = 0m;
                    estimateItem.Quantity = qtyValue;
                }
                if (item.TryGetProperty("price", out var priceProp))
                {
                    if (!TryReadDecimal(priceProp, out var priceValue))
                        priceValue = 0m;
                    estimateItem.Price = priceValue;
                }
                if (item.TryGetProperty("markup_percent", out var markupProp))
                {
                    TryReadDecimal(markupProp, out var markupValue);
                    estimateItem.MarkupPercent = markupValue;
                }

                if (item.TryGetProperty("category_markup_percent", out var categoryMarkupProp))
                {
                    TryReadDecimal(categoryMarkupProp, out var categoryMarkupValue);
                    estimateItem.CategoryMarkupPercent = categoryMarkupValue;
                }

                if (item.TryGetProperty("group_markup_percent", out var groupMarkupProp))
                {
                    TryReadDecimal(groupMarkupProp, out var groupMarkupValue);
                    estimateItem.GroupMarkupPercent = groupMarkupValue;
                }

                // A missing, null, empty or whitespace group name all become the same placeholder,
                // so every parsed item has a non-empty group name. A non-string value throws and
                // drops the row.
                if (item.TryGetProperty("group_name", out var groupProp))
                {
                    var groupRaw = groupProp.GetString();
                    estimateItem.GroupName = string.IsNullOrWhiteSpace(groupRaw) ? "Без группы" : groupRaw;
                }
                else
                {
                    estimateItem.GroupName = "Без группы";
                }

                // Category names follow the same rule as group names, with their own placeholder.
                if (item.TryGetProperty("category_name", out var categoryProp))
                {
                    var categoryRaw = categoryProp.GetString();
                    estimateItem.CategoryName = string.IsNullOrWhiteSpace(categoryRaw) ? "Без вида работ" : categoryRaw;
                }
                else
                {
                    estimateItem.CategoryName = "Без вида работ";
                }

                if (item.TryGetProperty("resource_type", out var typeProp))
                    estimateItem.ResourceType = typeProp.GetString() ?? "";

                // A parsable GUID string sets `WorkItemId`, and an explicit null clears it. An
                // empty or unparsable string, or any other kind, leaves the default.
                if (item.TryGetProperty("work_item", out var workItemProp))
                {
                    if (workItemProp.ValueKind == JsonValueKind.String)
                    {
                        var workItemString = workItemProp.GetString();
                        if (!string.IsNullOrEmpty(workItemString) &&
                            Guid.TryParse(workItemString, out var wid))
                        {
                            estimateItem.WorkItemId = wid;
                        }
                    }
                    else if (workItemProp.ValueKind == JsonValueKind.Null)
                    {
                        estimateItem.WorkItemId = null;
                    }
                }

                if (item.TryGetProperty("change_state", out var changeStateProp))
                {
                    var changeStateString = changeStateProp.GetString();
                    // Unknown or null change states map to `Unchanged`, as does any value other
                    // than the three listed.
                    estimateItem.ChangeState = changeStateString switch
                    {
                        "added" => ItemChangeState.Added,
                        "modified" => ItemChangeState.Modified,
                        "deleted" => ItemChangeState.Deleted,
                        _ => ItemChangeState.Unchanged
                    };
                }

                if (item.TryGetProperty("is_deleted", out var isDeletedProp))
                {
                    // Only JSON true sets the flag. False, null, or the string "true" all give
                    // false.
                    estimateItem.IsDeleted = isDeletedProp.ValueKind == JsonValueKind.True;
                }

                if (item.TryGetProperty("changed_fields", out var changedFieldsProp) &&
                    changedFieldsProp.ValueKind == JsonValueKind.Object)
                {
                    // The dictionary is created only when `changed_fields` is an object. Entries
                    // whose converted value is null are omitted. A repeated field name overwrites
                    // the earlier entry, because assignment goes through the indexer.
                    estimateItem.ChangedFields = new Dictionary<string, object>();
                    foreach (var field in changedFieldsProp.EnumerateObject())
                    {
                        var value = EstimateItem.ChangedFieldValue(field.Value);
                        if (value != null)
                            estimateItem.ChangedFields[field.Name] = value;
                    }
                }

                // Items are stamped with the requested `estimateId`, not with the id parsed from
                // the body.
                estimateItem.EstimateId = estimateId;
                estimate.Items.Add(estimateItem);
            }
            catch (Exception)
            {
                // Ignore problematic rows but keep accumulated items
            }
        }

        // The parsed row count replaces `ItemsCount` only when the server sent 0 or omitted it.
        // For example, a missing `items_count` with 5 surviving rows gives 5. Rows dropped by the
        // catch are not counted.
        if (estimate.ItemsCount == 0 && estimate.Items.Count > 0)
        {
            estimate.ItemsCount = estimate.Items.Count;
        }

        return estimate;
    }

    public async Task<List<Estimate>> GetEstimatesByCompanyAsync(Guid companyId, Guid? constructionObjectId = null, string? status = null)
    {
        try
        {
            // Filters are appended to the query only when supplied. `status` is appended exactly
            // as passed.
            var url = $"/api/v1/estimates/?company_id={companyId}";
            
            if (constructionObjectId.HasValue)
            {
                url += $"&construction_object_id={constructionObjectId.Value}";
            }
            
            if (!string.IsNullOrEmpty(status))
            {
                url += $"&status={status}";
            }
            
            // A network failure here is caught by the outer handler. The caller then sees an empty
            // list, the same as a company with no estimates.
            var response = await _httpClient.GetAsync(url);
            
            string content;
            try
            {
                // A failed body read ends in an empty list instead of an exception.
                content = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                return new List<Estimate>();
            }
            
            // A non-success status also gives an empty list, unlike `GetEstimateAsync`, which
            // throws.
            if (!response.IsSuccessStatusCode)
            {
                return new List<Estimate>();
            }
            
            try
            {
                // The body must be a top-level JSON array, and names bind case-insensitively. A
                // literal null deserializes to null and becomes an empty list; malformed JSON is
                // caught below.
                return JsonSerializer.Deserialize<List<Estimate>>(content, new JsonSerializerOptions { PropertyNameCaseInsensitive = true }) 
                       ?? new List<Estimate>();
            }
            catch (Exception)
            {
                return new List<Estimate>();
            }
        }
        catch (Exception)
        {
            return new List<Estimate>();
        }
    }
}
