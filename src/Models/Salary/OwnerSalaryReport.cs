using System.Text.Json.Serialization;

namespace IxneNia.Models.Salary;

/// <summary>
/// Salary paid by the company, in total and per recipient.
/// </summary>
public class OwnerSalaryReport
{
    [JsonPropertyName("total")]
    public decimal Total { get; set; }

    [JsonPropertyName("rows")]
    public List<OwnerSalaryReportRow> Rows { get; set; } = new();
}

public class OwnerSalaryReportRow
{
    [JsonPropertyName("counterparty")]
    public Guid? CounterpartyId { get; set; }

    [JsonPropertyName("counterparty_name")]
    public string CounterpartyName { get; set; } = "";

    [JsonPropertyName("amount")]
    public decimal Amount { get; set; }
}
