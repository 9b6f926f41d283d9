/*
 * Permission entity holding a code and a description, plus a catalog of sixteen string codes:
 * view, create, edit and delete for clients, estimates, companies and users. All lists every
 * constant. A new constant reaches code that iterates All only if it is also added there.
 */
using System;

namespace IxneNia.Models.Settings;

public class Permission
{
    /// <summary>
    /// New instances get a fresh Guid unless one is assigned.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// User.HasPermission compares this with the requested code, ignoring case.
    /// </summary>
    public string Code { get; set; }
    public string Description { get; set; }
}

public static class PermissionsCatalog
{
    // Клиенты
    public const string ViewClients = "ViewClients";
    public const string CreateClient = "CreateClient";
    public const string EditClient = "EditClient";
    public const string DeleteClient = "DeleteClient";

    // Сметы
    public const string ViewEstimates = "ViewEstimates";
    public const string CreateEstimate = "CreateEstimate";
    public const string EditEstimate = "EditEstimate";
    public const string DeleteEstimate = "DeleteEstimate";

    // Компании
    public const string ViewCompanies = "ViewCompanies";
    public const string CreateCompany = "CreateCompany";
    public const string EditCompany = "EditCompany";
    public const string DeleteCompany = "DeleteCompany";

    // Пользователи
    public const string ViewUsers = "ViewUsers";
    public const string CreateUser = "CreateUser";
    public const string EditUser = "EditUser";
    public const string DeleteUser = "DeleteUser";

    // Все разрешения (удобно для seed)
    public static readonly string[] All = new[]
    {
        ViewClients, CreateClient, EditClient, DeleteClient,
        ViewEstimates, CreateEstimate, EditEstimate, DeleteEstimate,
        ViewCompanies, CreateCompany, EditCompany, DeleteCompany,
        ViewUsers, CreateUser, EditUser, DeleteUser
    };
}
