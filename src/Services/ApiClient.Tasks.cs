/*
 * Wraps the task endpoints. Task choices (statuses, priorities, sections) are addressed by the
 * path companies/{id}/task-choices/, while tasks live under tasks/ with the company added through
 * AddCompanyId. Listing turns its optional filters into a query with AddQuery. A task update is
 * serialized to a JsonElement with PatchJsonOptions first, so its nulls reach the server. File
 * upload posts a multipart form with no text fields.
 */
using System.Text.Json;
using IxneNia.Models.Api;

namespace IxneNia.Services;

/// <summary>
/// Tasks, their files and the company's task choices (statuses, priorities, sections).
/// </summary>
public partial class ApiClient
{
    public Task<List<TaskChoiceDto>> GetTaskChoicesAsync(Guid companyId)
        => GetListAsync<TaskChoiceDto>($"companies/{companyId}/task-choices/");

    public Task<TaskChoiceDto?> CreateTaskChoiceAsync(Guid companyId, TaskChoiceDto choice)
        => PostAsync<TaskChoiceDto>($"companies/{companyId}/task-choices/", choice);

    /// <summary>
    /// The choice DTO is passed straight to PatchAsync, unlike UpdateTaskAsync. Its null fields are
    /// therefore handled by PatchAsync's own serialization, not PatchJsonOptions.
    /// </summary>
    public Task<TaskChoiceDto?> UpdateTaskChoiceAsync(Guid companyId, Guid choiceId, TaskChoiceDto choice)
        => PatchAsync<TaskChoiceDto>($"companies/{companyId}/task-choices/{choiceId}/", choice);

    public Task DeleteTaskChoiceAsync(Guid companyId, Guid choiceId)
        => DeleteAsync($"companies/{companyId}/task-choices/{choiceId}/");

    /// <summary>
    /// Each optional filter maps to its own query key. The parameter named type goes out as
    /// task_type, and the others keep their snake_case names.
    /// </summary>
    public Task<List<TaskDto>> GetTasksAsync(Guid companyId, string? type = null, Guid? clientId = null, Guid? constructionObjectId = null, string? status = null, string? priority = null, string? section = null, string? performerId = null, string? creatorId = null, string? search = null, string? ordering = null)
        => GetListAsync<TaskDto>(AddQuery(AddCompanyId("tasks/", companyId),
            ("task_type", type), ("client_id", clientId), ("construction_object_id", constructionObjectId), ("status", status),
            ("priority", priority), ("section", section), ("performer_id", performerId), ("creator_id", creatorId),
            ("search", search), ("ordering", ordering)));

    public Task<TaskDto?> CreateTaskAsync(Guid companyId, TaskCreateDto taskData)
        => PostAsync<TaskDto>(AddCompanyId("tasks/", companyId), taskData);

    /// <summary>
    /// Sends every field, nulls included (as UpdateIncomeAsync does), so a null performer or due
    /// date clears it.
    /// </summary>
    public Task<TaskDto?> UpdateTaskAsync(Guid companyId, Guid taskId, TaskUpdateDto taskData)
        => PatchAsync<TaskDto>(AddCompanyId($"tasks/{taskId}/", companyId), JsonSerializer.SerializeToElement(taskData, PatchJsonOptions));

    public Task DeleteTaskAsync(Guid companyId, Guid taskId)
        => DeleteAsync(AddCompanyId($"tasks/{taskId}/", companyId));

    /// <summary>
    /// The empty collection expression means no text fields are sent. The single path is wrapped in
    /// an array and sent under the field name "file", singular, unlike the "files" field of support
    /// tickets.
    /// </summary>
    public Task<TaskFileDto?> UploadTaskFileAsync(Guid companyId, Guid taskId, string filePath)
        => PostFormAsync<TaskFileDto>(AddCompanyId($"tasks/{taskId}/files/", companyId), [], "file", new[] { filePath });
}
