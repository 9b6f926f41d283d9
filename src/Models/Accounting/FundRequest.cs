using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Fund request as returned by the server, with its bills.
/// </summary>
public class FundRequest
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("company")]
    public Guid CompanyId { get; set; }

    [JsonPropertyName("type")]
    public FundRequestType Type { get; set; }

    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("status")]
    public FundRequestStatus Status { get; set; }

    [JsonPropertyName("created_at")]
    public DateTime? CreatedAt { get; set; }

    [JsonPropertyName("bills")]
    public List<FundRequestBill> Bills { get; set; } = new();
}

/// <summary>
/// Partial update of a fund request: null fields are left out.
/// </summary>
public class FundRequestUpdateDto
{
    [JsonPropertyName("title")]
    public string? Title { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [JsonPropertyName("bills")]
    public List<FundRequestBillUpdateDto>? Bills { get; set; }
}

/// <summary>
/// A user who may see a fund request.
/// </summary>
public class FundRequestAccessDto
{
    [JsonPropertyName("user")]
    public Guid UserId { get; set; }

    [JsonPropertyName("user_name")]
    public string? UserName { get; set; }
}
