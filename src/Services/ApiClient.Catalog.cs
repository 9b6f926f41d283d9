using System.Text.Json;
using IxneNia.Models.Datebase;
using IxneNia.Models.Documents;

namespace IxneNia.Services;

/// <summary>
/// Price database (groups, items, units, resource types) and document templates.
/// </summary>
public partial class ApiClient
{
    #region Price Database

    public async Task<List<DatabaseGroup>?> GetDatabaseGroupsAsync(Guid companyId)
        => await GetListAsync<DatabaseGroup>($"companies/{companyId}/database-groups/");

    public Task<DatabaseGroup?> CreateDatabaseGroupAsync(Guid companyId, string groupName)
        => PostAsync<DatabaseGroup>($"companies/{companyId}/database-groups/", new { name = groupName });

    public Task DeleteDatabaseGroupAsync(Guid companyId, string groupId)
        => DeleteAsync($"companies/{companyId}/database-groups/{groupId}/");

    public async Task<List<DatabaseItem>?> GetDatabaseItemsAsync(Guid companyId)
        => await GetListAsync<DatabaseItem>($"companies/{companyId}/database-items/");

    public Task<DatabaseItem?> CreateDatabaseItemAsync(Guid companyId, DatabaseItemCreate item)
        => PostAsync<DatabaseItem>($"companies/{companyId}/database-items/", item);

    public Task<DatabaseItem?> UpdateDatabaseItemAsync(Guid companyId, string itemId, DatabaseItemUpdate item)
        => PatchAsync<DatabaseItem>($"companies/{companyId}/database-items/{itemId}/", item);

    public Task DeleteDatabaseItemAsync(Guid companyId, string itemId)
        => DeleteAsync($"companies/{companyId}/database-items/{itemId}/");

    public async Task<List<string>?> GetCompanyUnitsAsync(Guid companyId)
        => await GetListAsync<string>($"companies/{companyId}/units/");

    /// <summary>
    /// The server answers with the stored unit name as a JSON string.
    /// </summary>
    public async Task<string?> CreateCompanyUnitAsync(Guid companyId, string unitName)
        => JsonSerializer.Deserialize<string>(await PostAsync<string>($"companies/{companyId}/units/", new { name = unitName }) ?? "null", JsonOptions);

    public Task DeleteCompanyUnitAsync(Guid companyId, string unitName)
        => DeleteAsync($"companies/{companyId}/units/{Uri.EscapeDataString(unitName)}/");

    public async Task<List<UnitOfMeasure>?> GetUnitsOfMeasureAsync(Guid? companyId = null)
        => await GetListAsync<UnitOfMeasure>(AddQuery("units-of-measure/", ("company_id", companyId ?? _currentCompanyId)));

    public async Task<List<ResourceType>?> GetResourceTypesAsync(Guid? companyId = null)
        => await GetListAsync<ResourceType>(AddQuery("resource-types/", ("company_id", companyId ?? _currentCompanyId)));

    public Task<ResourceType?> CreateResourceTypeAsync(Guid companyId, ResourceType resourceType)
        => PostAsync<ResourceType>($"companies/{companyId}/resource-types/", resourceType);

    #endregion

    #region Document Templates

    public Task<List<DocumentTemplateCategory>> GetDocumentTemplateCategoriesAsync(Guid companyId, string? source = null)
        => GetListAsync<DocumentTemplateCategory>(AddQuery($"companies/{companyId}/document-template-categories/", ("source", source)));

    public Task<DocumentTemplateCategory?> CreateDocumentTemplateCategoryAsync(Guid companyId, string name, string? description = null)
        => PostAsync<DocumentTemplateCategory>($"companies/{companyId}/document-template-categories/", new { name, description });

    public Task DeleteDocumentTemplateCategoryAsync(Guid companyId, Guid categoryId)
        => DeleteAsync($"companies/{companyId}/document-template-categories/{categoryId}/");

    public Task<List<DocumentTemplate>> GetDocumentTemplatesAsync(Guid companyId, Guid? categoryId = null, string? source = null, string? search = null)
        => GetListAsync<DocumentTemplate>(AddQuery($"companies/{companyId}/document-templates/",
            ("category_id", categoryId), ("source", source), ("search", search)));

    public Task<DocumentTemplate?> UploadDocumentTemplateAsync(Guid companyId, string name, string filePath, Guid? categoryId = null, string? description = null, Guid? sourceTemplateId = null)
        => PostFormAsync<DocumentTemplate>($"companies/{companyId}/document-templates/",
            new Dictionary<string, string?>
            {
                ["name"] = name,
                ["category"] = categoryId?.ToString(),
                ["description"] = description,
                ["source_template"] = sourceTemplateId?.ToString()
            },
            "file", new[] { filePath });

    public Task DeleteDocumentTemplateAsync(Guid companyId, Guid templateId)
        => DeleteAsync($"companies/{companyId}/document-templates/{templateId}/");

    #endregion
}
