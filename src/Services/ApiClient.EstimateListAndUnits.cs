/*
 * Fetches a company's estimates over HTTP, turns the loosely typed JSON into Estimate objects with
 * their items, and refuses unit updates. GetEstimatesAsync builds the query from optional filters
 * and fails on a non-success status. It then reads each field only when present and well typed,
 * using TryReadDecimal for the percentage, amount, quantity and price fields. Reading tolerates
 * errors at two levels: a failing item is dropped from its estimate, and a failing estimate is
 * dropped from the list. Neither aborts the call.
 */
using IxneNia.Models;
using IxneNia.Models.Datebase;
using IxneNia.Models.Estimates;
using IxneNia.Models.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace IxneNia.Services
{
    public partial class ApiClient : IApiClient, IDisposable
    {
        /// <summary>
        /// Builds the estimate list from either a bare JSON array or a paged object with a
        /// "results" array. An object without a "results" array yields an empty list rather than an
        /// error. An estimate or item that throws while being read is dropped silently, so the
        /// result can be shorter than the server's list.
        /// </summary>
        public async Task<List<Estimate>> GetEstimatesAsync(Guid companyId, Guid? constructionObjectId = null, string? status = null)
        {
            var endpoint = AddCompanyId("estimates/", companyId);
            if (constructionObjectId.HasValue)
            {
                // The separator depends on whether the endpoint already holds a query. For
                // example, "estimates/?a=1" gets "&construction_object_id=…", while a bare path
                // gets "?" first. The same check lets the status filter follow correctly after
                // this one.
                endpoint += endpoint.Contains("?") ? "&" : "?";
                // A Guid interpolates in its hyphenated hex form, which needs no URL escaping.
                endpoint += $"construction_object_id={constructionObjectId.Value}";
            }

            if (!string.IsNullOrWhiteSpace(status))
            {
                endpoint += endpoint.Contains("?") ? "&" : "?";
                // The status is free text from the caller, so it is escaped. For example, "in
                // work" becomes "in%20work".
                endpoint += $"status={Uri.EscapeDataString(status)}";
            }

            // The leading slash makes the path root-relative to the client's base address, so any
            // path part of that base is replaced.
            var response = await _httpClient.GetAsync($"/api/v1/{endpoint}");
            // The body is read before the status check so the error message can include what the
            // server returned.
            var content = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // Every non-success status, including 403, surfaces as HttpRequestException;
                // PermissionDeniedException is not thrown here.
                throw new HttpRequestException($"API request failed: {response.StatusCode} - {content}");
            }

            // Parsing happens outside the per-estimate try blocks, so malformed JSON throws
            // JsonException out of the method. The document is disposed when the method returns.
            using var document = JsonDocument.Parse(content);
            var root = document.RootElement;
            var list = new List<Estimate>();

            JsonElement items;
            if (root.ValueKind == JsonValueKind.Array)
            {
                items = root;
            }
            else if (!root.TryGetProperty("results", out items) || items.ValueKind != JsonValueKind.Array)
            {
                // A paged object with a null or missing "results" ends here with an empty list,
                // with no exception.
                return list;
            }

            foreach (var element in items.EnumerateArray())
            {
                // Any read that throws drops only this estimate. For example, GetString on a
                // numeric "title" throws InvalidOperationException, and the estimate is skipped.
                try
                {
                    var estimate = new Estimate();

                    // A missing or unparsable id leaves Id at whatever Estimate starts with. A
                    // non-string id throws and drops the estimate.
                    if (element.TryGetProperty("id", out var id) && Guid.TryParse(id.GetString(), out var guidId))
                        estimate.Id = guidId;

                    if (element.TryGetProperty("title", out var title))
                        estimate.Title = title.GetString();

                    // The match is exact and case-sensitive. An unknown code or a JSON null maps
                    // to Черновик, so "Active" also becomes a draft.
                    if (element.TryGetProperty("status", out var statusElement))
                        estimate.Status = statusElement.GetString() switch
                        {
                            "draft" => EstimateStatus.Черновик,
                            "active" => EstimateStatus.ВРаботе,
                            "in_work_pending" => EstimateStatus.НаПодтверждении,
                            "needs_revision" => EstimateStatus.НаДоработку,
                            "completed" => EstimateStatus.Завершенная,
                            "archived" => EstimateStatus.НеАктуальная,
                            _ => EstimateStatus.Черновик
                        };

                    // Each percentage and amount is assigned only when TryReadDecimal succeeds;
                    // otherwise the property keeps its initial value.
                    if (element.TryGetProperty("estimate_markup_percent", out var markupPercent) && TryReadDecimal(markupPercent, out decimal markupValue))
                        estimate.EstimateMarkupPercent = markupValue;

                    if (element.TryGetProperty("unforeseen_expenses_percent", out var unforeseenPercent) && TryReadDecimal(unforeseenPercent, out decimal unforeseenPercentValue))
                        estimate.UnforeseenExpensesPercent = unforeseenPercentValue;

                    if (element.TryGetProperty("unforeseen_expenses_amount", out var unforeseenAmount) && TryReadDecimal(unforeseenAmount, out decimal unforeseenAmountValue))
                        estimate.UnforeseenExpensesAmount = unforeseenAmountValue;

                    if (element.TryGetProperty("discount_percent", out var discountPercent) && TryReadDecimal(discountPercent, out decimal discountPercentValue))
                        estimate.DiscountPercent = discountPercentValue;

                    if (element.TryGetProperty("discount_amount", out var discountAmount) && TryReadDecimal(discountAmount, out decimal discountAmountValue))
                        estimate.DiscountAmount = discountAmountValue;

                    // DateTime.TryParse uses the current culture. An ISO string ending in "Z" is
                    // converted to local time, and an unparsable string leaves the property
                    // unchanged.
                    if (element.TryGetProperty("created_at", out var createdAt) && DateTime.TryParse(createdAt.GetString(), out var createdDate))
                        estimate.CreatedAt = createdDate;

                    if (element.TryGetProperty("updated_at", out var updatedAt) && DateTime.TryParse(updatedAt.GetString(), out var updatedDate))
                        estimate.UpdatedAt = updatedDate;

                    if (element.TryGetProperty("items_count", out var itemsCount))
                    {
                        // GetInt32 throws FormatException for a non-integer such as 3.5 or a value
                        // outside Int32. That drops the whole estimate.
                        if (itemsCount.ValueKind == JsonValueKind.Number)
                            estimate.ItemsCount = itemsCount.GetInt32();
                    }

                    if (element.TryGetProperty("has_pending_changes", out var hasPendingChanges))
                    {
                        // Only the literals true and false are used. A JSON null or the string
                        // "true" leaves the flag untouched.
                        if (hasPendingChanges.ValueKind == JsonValueKind.True || hasPendingChanges.ValueKind == JsonValueKind.False)
                            estimate.HasPendingChanges = hasPendingChanges.GetBoolean();
                    }

                    if (element.TryGetProperty("total_cost", out var totalCost))
                    {
                        // GetDecimal throws if the number does not fit a decimal, which drops the
                        // estimate.
                        if (totalCost.ValueKind == JsonValueKind.Number)
                            estimate.TotalCostValue = totalCost.GetDecimal();
                    }

                    if (element.TryGetProperty("has_documents", out var hasDocuments))
                    {
                        // Anything but a literal true sets false here, including null and the
                        // string "true". This differs from has_pending_changes, which is left
                        // unchanged in those cases.
                        estimate.HasDocuments = hasDocuments.ValueKind == JsonValueKind.True;
                    }

                    if (element.TryGetProperty("revision_comment", out var revisionComment))
                    {
                        // A JSON null gives a null comment; a non-string value throws and drops
                        // the estimate.
                        estimate.RevisionComment = revisionComment.GetString();
                    }

                    if (element.TryGetProperty("company", out var companyElement))
                    {
                        // Only the plain string form is read; an object under "company" leaves
                        // CompanyId unchanged.
                        if (companyElement.ValueKind == JsonValueKind.String && Guid.TryParse(companyElement.GetString(), out var companyGuid))
                            estimate.CompanyId = companyGuid;
                    }

                    // construction_object приходит как UUID или как объект с id
                    if (element.TryGetProperty("construction_object", out var constructionObjectElement))
                    {
                        if (constructionObjectElement.ValueKind == JsonValueKind.String)
                        {
                            if (Guid.TryParse(constructionObjectElement.GetString(), out var constructionObjectGuid))
                                estimate.ConstructionObjectId = constructionObjectGuid;
                        }
                        else if (constructionObjectElement.ValueKind == JsonValueKind.Object)
                        {
                            // A nested id that is not a string throws from GetString and drops the
                            // estimate.
                            if (constructionObjectElement.TryGetProperty("id", out var objectIdElement) && Guid.TryParse(objectIdElement.GetString(), out var objectIdGuid))
                                estimate.ConstructionObjectId = objectIdGuid;
                        }
                    }

                    // Items is reset to a fresh list on every estimate, so it is never left from
                    // the estimate's defaults, even when neither item key is present.
                    estimate.Items = new List<EstimateItem>();
                    // "items" wins whenever it is an array. "items_snapshot" is used only when
                    // "items" is missing or not an array; for example, "items": null with a
                    // snapshot array reads the snapshot.
                    var hasItemCollection = element.TryGetProperty("items", out var itemElements) && itemElements.ValueKind == JsonValueKind.Array;
                    if (!hasItemCollection
                        && element.TryGetProperty("items_snapshot", out var itemsSnapshot)
                        && itemsSnapshot.ValueKind == JsonValueKind.Array)
                    {
                        itemElements = itemsSnapshot;
                        hasItemCollection = true;
                    }

                    if (hasItemCollection)
                    {
                        foreach (var itemElement in itemElements.EnumerateArray())
                        {
                            // A failing item is skipped, and its estimate is still added with the
                            // remaining items.
                            try
                            {
                                var estimateItem = new EstimateItem();

                                // Only a string id is parsed; a numeric id leaves the item Id at
                                // its default without throwing.
                                if (itemElement.TryGetProperty("id", out var itemId) && itemId.ValueKind == JsonValueKind.String)
                                {
                                    var idString = itemId.GetString();
                                    if (!string.IsNullOrEmpty(idString) && Guid.TryParse(idString, out var guidItemId))
                                        estimateItem.Id = guidItemId;
                                }

                                // A null name becomes an empty string, and a non-string value
                                // throws and drops the item.
                                if (itemElement.TryGetProperty("name", out var name))
                                    estimateItem.Name = name.GetString() ?? "";

                                if (itemElement.TryGetProperty("unit", out var unit))
                                    estimateItem.Unit = unit.GetString() ?? "";

                                if (itemElement.TryGetProperty("quantity", out var quantity))
                                {
                                    // The return value is ignored, so the out value is assigned
                                    // even when reading fails. The estimate-level fields instead
                                    // keep their previous value on failure.
                                    TryReadDecimal(quantity, out var qty);
                                    estimateItem.Quantity = qty;
                                }

                                if (itemElement.TryGetProperty("price", out var price))
                                {
                                    TryReadDecimal(price, out var priceVal);
                                    estimateItem.Price = priceVal;
                                }
                                if (itemElement.TryGetProperty("markup_percent", out var markup))
                                {
                                    TryReadDecimal(markup, out var markupVal);
                                    estimateItem.MarkupPercent = markupVal;
                                }

                                if (itemElement.TryGetProperty("category_markup_percent", out var itemCategoryMarkup))
                                {
                                    TryReadDecimal(itemCategoryMarkup, out var categoryMarkupValue);
                                    estimateItem.CategoryMarkupPercent = categoryMarkupValue;
                                }

                                if (itemElement.TryGetProperty("group_markup_percent", out var itemGroupMarkup))
                                {
                                    TryReadDecimal(itemGroupMarkup, out var groupMarkupValue);
                                    estimateItem.GroupMarkupPercent = groupMarkupValue;
                                }

                                if (itemElement.TryGetProperty("group_name", out var groupName))
                                {
                                    // The fallback applies when the key is missing or null. An
                                    // empty string is kept as an empty group name.
                                    estimateItem.GroupName = groupName.GetString() ?? "Без группы";
                                }
                                else
                                {
                                    estimateItem.GroupName = "Без группы";
                                }

                                // Follows the same rule as group_name: missing or null gives "Без
                                // вида работ", while an empty string stays empty.
                                if (itemElement.TryGetProperty("category_name", out var categoryName))
                                {
                                    estimateItem.CategoryName = categoryName.GetString() ?? "Без вида работ";
                                }
                                else
                                {
                                    estimateItem.CategoryName = "Без вида работ";
                                }

                                // When the key is missing, ResourceType keeps the item's initial
                                // value rather than becoming empty.
                                if (itemElement.TryGetProperty("resource_type", out var resourceType))
                                {
                                    estimateItem.ResourceType = resourceType.GetString() ?? "";
                                }

                                // Загрузка столбца предложения (work_item)
                                if (itemElement.TryGetProperty("work_item", out var wi) && wi.ValueKind == JsonValueKind.String)
                                {
                                    var wiStr = wi.GetString();
                                    // An empty string or a non-Guid value leaves WorkItemId unset.
                                    if (!string.IsNullOrEmpty(wiStr) && Guid.TryParse(wiStr, out var wiId))
                                    {
                                        estimateItem.WorkItemId = wiId;
                                    }
                                }

                                // Привязываем позицию к смете
                                estimateItem.EstimateId = estimate.Id;
                                
                                estimate.Items.Add(estimateItem);
                            }
                            catch (Exception)
                            {
                            }
                        }
                        
                        // Если ItemsCount не был установлен отдельно, установим его по длине списка загруженных элементов
                        if (estimate.ItemsCount == 0)
                        {
                            // Counts only items that were read without error. If items_count was
                            // absent and one of 5 items threw, this gives 4. An explicit
                            // items_count of 0 is also replaced this way.
                            estimate.ItemsCount = estimate.Items.Count;
                        }
                    }

                    // An estimate with neither item key is still added, with an empty Items list
                    // and the items_count from the server.
                    list.Add(estimate);
                }
                catch (Exception)
                {
                }
            }

            return list;
        }

        /// <summary>
        /// Общие единицы измерения теперь есть только на бэкенде, обновление не поддерживается.
        /// </summary>
        public async Task<UnitOfMeasure?> UpdateUnitAsync(Guid companyId, Guid unitId, string symbol, string? fullName = null, string? comment = null)
        {
            // The method is async, so the exception is stored in the returned task and raised when
            // it is awaited, not at the call.
            throw new NotSupportedException("Единицы измерения теперь только общие, обновление запрещено.");
        }
    }
}
