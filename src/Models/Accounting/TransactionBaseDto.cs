/*
 * Abstract base for income and expense bodies. It cannot be created directly. A derived body is
 * serialized with these shared keys alongside its own.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Fields that income and expense bodies share.
/// </summary>
public abstract class TransactionBaseDto
{
    /// <summary>
    /// CompanyId is a plain Guid, so it is always written. It is Guid.Empty if never set.
    /// </summary>
    [JsonPropertyName("company")]
    public Guid CompanyId { get; set; }

    /// <summary>
    /// AccountId is nullable, unlike CompanyId, so a body can omit the account.
    /// </summary>
    [JsonPropertyName("account")]
    public Guid? AccountId { get; set; }

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// The four flags default to false and are independent. Nothing in this type restricts which
    /// ones may be true together.
    /// </summary>
    [JsonPropertyName("is_cash")]
    public bool IsCash { get; set; }

    [JsonPropertyName("is_loan")]
    public bool IsLoan { get; set; }

    [JsonPropertyName("is_credit")]
    public bool IsCredit { get; set; }

    [JsonPropertyName("is_investment")]
    public bool IsInvestment { get; set; }
}
