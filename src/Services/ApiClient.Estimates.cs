using IxneNia.Models.Accounting;
using IxneNia.Models.Estimates;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Estimates

    public Task<List<Estimate>> GetGlobalEstimatesAsync(Guid companyId, string? status = null)
        => GetEstimatesAsync(companyId, null, status);

    /// <summary>
    /// The body is built by BuildEstimateDto rather than sent as the Estimate object itself.
    /// CreateEstimateTemplateAsync, by contrast, posts its model unchanged.
    /// </summary>
    public Task<Estimate?> CreateEstimateAsync(Guid companyId, Estimate estimate)
        => PostAsync<Estimate>($"estimates/?company_id={companyId}", BuildEstimateDto(companyId, estimate));

    public Task<EstimateCalculationResponse?> CreateEstimateFromCalculatorAsync(Guid companyId, EstimateCalculationRequest request)
        => PostAsync<EstimateCalculationResponse>($"estimates/calculate/?company_id={companyId}", request);

    /// <summary>
    /// The body is null; the path alone names the estimate and the action.
    /// </summary>
    public Task<Estimate?> ApproveEstimateChangesAsync(Guid companyId, Guid estimateId)
        => PostAsync<Estimate>($"estimates/{estimateId}/approve_changes/?company_id={companyId}", null);

    public Task<Estimate?> RejectEstimateChangesAsync(Guid companyId, Guid estimateId)
        => PostAsync<Estimate>($"estimates/{estimateId}/reject_changes/?company_id={companyId}", null);

    /// <summary>
    /// The field name in the body comes from the parameter name, so renaming the parameter changes
    /// what the server receives. The same holds for the anonymous bodies below.
    /// </summary>
    public Task<Estimate?> RejectEstimateWorkAsync(Guid companyId, Guid estimateId, string? comment = null)
        => PostAsync<Estimate>($"estimates/{estimateId}/reject_work/?company_id={companyId}", new { comment });

    /// <summary>
    /// Only the date part is sent, so the time of day is lost, and a null date stays null. No
    /// culture is passed, so the current culture's calendar formats the year. The item id is a
    /// string here, not a Guid.
    /// </summary>
    public Task<PayItemResponse?> PayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount, DateTime? date = null, string? comment = null)
        => PostAsync<PayItemResponse>($"estimates/{estimateId}/pay_item/?company_id={companyId}",
            new { item_id = itemId, amount, date = date?.ToString("yyyy-MM-dd"), comment });

    /// <summary>
    /// Unlike PayEstimateItemAsync, this call has no date or comment, only the item and amount.
    /// </summary>
    public Task<PayItemResponse?> UnpayEstimateItemAsync(Guid companyId, Guid estimateId, string itemId, decimal amount)
        => PostAsync<PayItemResponse>($"estimates/{estimateId}/unpay_item/?company_id={companyId}", new { item_id = itemId, amount });

    public Task<List<EstimateComment>> GetEstimateCommentsAsync(Guid companyId, Guid estimateId)
        => GetListAsync<EstimateComment>($"estimates/{estimateId}/comments/?company_id={companyId}");

    #endregion

    #region Estimate Templates

    public Task<List<EstimateTemplateCategory>> GetEstimateTemplateCategoriesAsync(Guid companyId)
        => GetListAsync<EstimateTemplateCategory>($"estimate-template-categories/?company_id={companyId}");

    public Task<EstimateTemplateCategory?> CreateEstimateTemplateCategoryAsync(Guid companyId, string name, string? description = null)
        => PostAsync<EstimateTemplateCategory>($"estimate-template-categories/?company_id={companyId}", new { name, description });

    public Task DeleteEstimateTemplateCategoryAsync(Guid companyId, Guid categoryId)
        => DeleteAsync($"estimate-template-categories/{categoryId}/?company_id={companyId}");

    public Task<List<EstimateTemplate>> GetEstimateTemplatesAsync(Guid companyId, Guid? categoryId = null)
        => GetListAsync<EstimateTemplate>(AddQuery($"estimate-templates/?company_id={companyId}", ("category_id", categoryId)));

    public Task<EstimateTemplate?> GetEstimateTemplateAsync(Guid companyId, Guid templateId)
        => GetAsync<EstimateTemplate>($"estimate-templates/{templateId}/?company_id={companyId}");

    public Task<EstimateTemplate?> CreateEstimateTemplateAsync(Guid companyId, EstimateTemplate template)
        => PostAsync<EstimateTemplate>($"estimate-templates/?company_id={companyId}", template);

    /// <summary>
    /// This is the one template call that uses PUT and sends the whole template, where the task
    /// updates use PATCH.
    /// </summary>
    public Task<EstimateTemplate?> UpdateEstimateTemplateAsync(Guid companyId, Guid templateId, EstimateTemplate template)
        => PutAsync<EstimateTemplate>($"estimate-templates/{templateId}/?company_id={companyId}", template);

    public Task DeleteEstimateTemplateAsync(Guid companyId, Guid templateId)
        => DeleteAsync($"estimate-templates/{templateId}/?company_id={companyId}");

    /// <summary>
    /// The site id goes out under construction_object, with no _id suffix, unlike the query keys
    /// used elsewhere.
    /// </summary>
    public Task<Estimate?> CreateEstimateFromTemplateAsync(Guid companyId, Guid templateId, Guid constructionObjectId, string? title = null)
        => PostAsync<Estimate>($"estimate-templates/{templateId}/create_estimate/?company_id={companyId}",
            new { construction_object = constructionObjectId, title });

    #endregion
}
