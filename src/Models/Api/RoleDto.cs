using System.Text.Json.Serialization;

namespace IxneNia.Models.Api;

/// <summary>
/// Роль в компании с кодами её прав.
/// </summary>
public class RoleDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [JsonPropertyName("permissions")]
    public List<string> Permissions { get; set; } = new();
}

/// <summary>
/// Право из каталога прав.
/// </summary>
public class PermissionDto
{
    [JsonPropertyName("code")]
    public string? Code { get; set; }

    [JsonPropertyName("description")]
    public string? Description { get; set; }
}
