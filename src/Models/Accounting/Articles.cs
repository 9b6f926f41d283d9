using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

/// <summary>
/// Income article (category) of a company.
/// </summary>
public class IncomeArticle
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}

/// <summary>
/// Article body; CompanyId is left out when unset (the update call does not set it).
/// </summary>
public class IncomeArticleDto
{
    [JsonPropertyName("company")]
    public Guid? CompanyId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}

/// <summary>
/// Expense article (category) of a company.
/// </summary>
public class ExpenseArticle
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}

public class ExpenseArticleDto
{
    [JsonPropertyName("company")]
    public Guid? CompanyId { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; } = "";
}
