using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Company account as the accounts settings list shows it.
/// </summary>
public class CompanyAccountDto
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
