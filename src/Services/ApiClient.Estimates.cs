using IxneNia.Models.Accounting;
using IxneNia.Models.Estimates;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Estimates

    public Task<List<Estimate>> GetGlobalEstimatesAsync(Guid companyId, string? status = null)
        => GetEstimatesAsync(companyId, null, status);

    public Task<Estimate?> CreateEstimateAsync(Guid companyId, Estimate estimate)
        => PostAsync<Estimate>($"estimates/?company_id={companyId}", EstimateBody(companyId, estimate));

    public Task<EstimateCalculationResponse?> CreateEstimateFromCalculatorAsync(Guid companyId, EstimateCalculationRequest request)
        => PostAsync<EstimateCalculationResponse>($"estimates/calculate/?company_id={companyId}", request);

    public Task<Estimate?> ApproveEstimateChangesAsync(Guid companyId, Guid estimateId)
        => PostAsync<Estimate>($"estimates/{estimateId}/approve_changes/?company_id={companyId}", null);

    public Task<Estimate?> RejectEstimateChangesAsync(Guid companyId, Guid estimateId)
        => PostAsync<Estimate>($"estimates/{estimateId}/reject_changes/?company_id={companyId}", null);

    public Task<Estimate?> RejectEstimateWorkAsync(Guid companyId, Guid estimateId, string? comment = null)
        => PostAsync<Estimate>($"estimates/{estimateId}/reject_work/?company_id={companyId}", new { comment });

    public Task<PayItemResponse?> PayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount, DateTime? date = null, string? comment = null)
        => PostAsync<PayItemResponse>($"estimates/{estimateId}/pay_item/?company_id={companyId}",
            new { item_id = itemId, amount, date = date?.ToString("yyyy-MM-dd"), comment });

    public Task<PayItemResponse?> UnpayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount)
        => PostAsync<PayItemResponse>($"estimates/{estimateId}/unpay_item/?company_id={companyId}", new { item_id = itemId, amount });

    public async Task<List<EstimateComment>> GetEstimateCommentsAsync(Guid companyId, Guid estimateId)
        => DeserializeListOrPaginated<EstimateComment>(
            await GetAsync<string>($"estimates/{estimateId}/comments/?company_id={companyId}"), JsonOptions);

    /// <summary>
    /// The body UpdateEstimateAsync sends; JsonOptions writes the status as the server's code.
    /// </summary>
    private static Dictionary<string, object?> EstimateBody(Guid companyId, Estimate estimate)
    {
        var body = new Dictionary<string, object?>
        {
            ["company"] = companyId,
            ["title"] = estimate.Title,
            ["status"] = estimate.Status,
            ["estimate_markup_percent"] = estimate.EstimateMarkupPercent,
            ["unforeseen_expenses_percent"] = estimate.UnforeseenExpensesPercent,
            ["unforeseen_expenses_amount"] = estimate.UnforeseenExpensesAmount,
            ["discount_percent"] = estimate.DiscountPercent,
            ["discount_amount"] = estimate.DiscountAmount,
            ["has_pending_changes"] = estimate.HasPendingChanges,
            ["items"] = estimate.Items?.Select(i => EstimateItemBody(i, true)).ToList(),
            ["accounting_items_snapshot"] = estimate.AccountingItemsSnapshot?.Select(i => EstimateItemBody(i, false)).ToList()
        };
        if (estimate.ConstructionObjectId != Guid.Empty)
            body["construction_object"] = estimate.ConstructionObjectId;
        return body;
    }

    /// <summary>
    /// Snapshot lines carry no change tracking and send work_item only when set.
    /// </summary>
    private static Dictionary<string, object?> EstimateItemBody(EstimateItem item, bool tracked)
    {
        var body = new Dictionary<string, object?>
        {
            ["name"] = item.Name,
            ["unit"] = item.Unit,
            ["quantity"] = item.Quantity,
            ["price"] = item.Price,
            ["markup_percent"] = item.MarkupPercent,
            ["group_name"] = item.GroupName ?? "Без группы",
            ["category_name"] = item.CategoryName ?? "Без вида работ",
            ["resource_type"] = item.ResourceType ?? "",
            ["is_deleted"] = item.IsDeleted
        };
        if (tracked)
        {
            body["work_item"] = item.WorkItemId;
            body["change_state"] = item.ChangeState.ToString().ToLower();
            body["changed_fields"] = item.ChangedFields ?? new Dictionary<string, object?>();
        }
        else if (item.WorkItemId.HasValue)
            body["work_item"] = item.WorkItemId;
        if (item.Id != Guid.Empty)
            body["id"] = item.Id;
        return body;
    }

    #endregion

    #region Estimate Templates

    public async Task<List<EstimateTemplateCategory>> GetEstimateTemplateCategoriesAsync(Guid companyId)
        => DeserializeListOrPaginated<EstimateTemplateCategory>(
            await GetAsync<string>($"estimate-template-categories/?company_id={companyId}"), JsonOptions);

    public Task<EstimateTemplateCategory?> CreateEstimateTemplateCategoryAsync(Guid companyId, string name, string? description = null)
        => PostAsync<EstimateTemplateCategory>($"estimate-template-categories/?company_id={companyId}", new { name, description });

    public Task DeleteEstimateTemplateCategoryAsync(Guid companyId, Guid categoryId)
        => DeleteAsync($"estimate-template-categories/{categoryId}/?company_id={companyId}");

    public async Task<List<EstimateTemplate>> GetEstimateTemplatesAsync(Guid companyId, Guid? categoryId = null)
        => DeserializeListOrPaginated<EstimateTemplate>(
            await GetAsync<string>(AddQuery($"estimate-templates/?company_id={companyId}", ("category_id", categoryId))), JsonOptions);

    public Task<EstimateTemplate?> GetEstimateTemplateAsync(Guid companyId, Guid templateId)
        => GetAsync<EstimateTemplate>($"estimate-templates/{templateId}/?company_id={companyId}");

    public Task<EstimateTemplate?> CreateEstimateTemplateAsync(Guid companyId, EstimateTemplate template)
        => PostAsync<EstimateTemplate>($"estimate-templates/?company_id={companyId}", template);

    public Task<EstimateTemplate?> UpdateEstimateTemplateAsync(Guid companyId, Guid templateId, EstimateTemplate template)
        => PutAsync<EstimateTemplate>($"estimate-templates/{templateId}/?company_id={companyId}", template);

    public Task DeleteEstimateTemplateAsync(Guid companyId, Guid templateId)
        => DeleteAsync($"estimate-templates/{templateId}/?company_id={companyId}");

    public Task<Estimate?> CreateEstimateFromTemplateAsync(Guid companyId, Guid templateId, Guid constructionObjectId, string? title = null)
        => PostAsync<Estimate>($"estimate-templates/{templateId}/create_estimate/?company_id={companyId}",
            new { construction_object = constructionObjectId, title });

    #endregion
}
