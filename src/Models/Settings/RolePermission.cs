/*
 * Link entity joining one Role to one Permission, holding both foreign keys and both navigations.
 */
namespace IxneNia.Models.Settings;

public class RolePermission
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid RoleId { get; set; }
    public Role Role { get; set; }
    public Guid PermissionId { get; set; }
    public Permission Permission { get; set; }
}
