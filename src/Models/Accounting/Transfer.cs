/*
 * Transfer is the read shape and shows both accounts by id and by name. TransferCreateDto is the
 * write shape and sends only the ids plus the owning company, amount, date and comment.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Transfer of money between two company accounts.
/// </summary>
public class Transfer
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("from_account")]
    public Guid FromAccountId { get; set; }

    /// <summary>
    /// The account names are nullable, so a response may carry only the ids.
    /// </summary>
    [JsonPropertyName("from_account_name")]
    public string? FromAccountName { get; set; }

    [JsonPropertyName("to_account")]
    public Guid ToAccountId { get; set; }

    [JsonPropertyName("to_account_name")]
    public string? ToAccountName { get; set; }

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    /// <summary>
    /// Comment defaults to an empty string when reading, while the create body's Comment is
    /// nullable.
    /// </summary>
    [JsonPropertyName("comment")]
    public string Comment { get; set; } = "";
}

/// <summary>
/// Body for creating or updating a transfer.
/// </summary>
public class TransferCreateDto
{
    /// <summary>
    /// Only the create body carries the company. The read shape has no company key.
    /// </summary>
    [JsonPropertyName("company")]
    public Guid CompanyId { get; set; }

    [JsonPropertyName("from_account")]
    public Guid FromAccountId { get; set; }

    [JsonPropertyName("to_account")]
    public Guid ToAccountId { get; set; }

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    /// <summary>
    /// Date is a DateTime, which System.Text.Json writes in ISO 8601 form.
    /// </summary>
    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }
}
