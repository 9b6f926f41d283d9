using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Занятое место одного модуля (сметы, заявки, задачи...).
/// </summary>
public class CompanyStorageModuleUsageDto
{
    [JsonPropertyName("module")]
    public string Module { get; set; } = "";

    [JsonPropertyName("used_bytes")]
    public long UsedBytes { get; set; }

    [JsonPropertyName("files_count")]
    public int FilesCount { get; set; }
}

/// <summary>
/// Активный дополнительный пакет хранилища.
/// </summary>
public class CompanyStorageAddonPackageDto
{
    [JsonPropertyName("code")]
    public string Code { get; set; } = "";

    [JsonPropertyName("storage_bytes")]
    public long StorageBytes { get; set; }

    [JsonPropertyName("expires_at")]
    public DateTime? ExpiresAt { get; set; }
}

/// <summary>
/// Созданный платёж за дополнительный пакет хранилища.
/// </summary>
public class CreateStorageAddonPaymentResult : BaseApiResponse
{
    [JsonPropertyName("payment")]
    public PaymentData? Payment { get; set; }
}
