using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Company money account (bank account or cashbox).
/// </summary>
public class Account
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";

    [JsonPropertyName("details")]
    public string Details { get; set; } = "";

    [JsonPropertyName("current_balance")]
    public decimal CurrentBalance { get; set; }
}

/// <summary>
/// Balance of one account.
/// </summary>
public class AccountBalance
{
    [JsonPropertyName("account")]
    public Guid AccountId { get; set; }

    [JsonPropertyName("account_name")]
    public string AccountName { get; set; } = "";

    [JsonPropertyName("balance")]
    public decimal Balance { get; set; }
}
