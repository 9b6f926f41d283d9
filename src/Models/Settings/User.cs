/*
 * User account with a login, password hash and role; HasPermission answers checks from the loaded
 * Role.
 */
using System.Linq;

namespace IxneNia.Models.Settings
{
    public class User
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Login { get; set; }
        public string PasswordHash { get; set; }
        public string? FullName { get; set; }
        public Guid RoleId { get; set; }
        public Role Role { get; set; }

        public bool HasPermission(string code)
        {
            // Если роль администратора → все разрешения
            if (Role != null && string.Equals(Role.Name, "Администратор", StringComparison.OrdinalIgnoreCase))
                return true;

            // A missing Role or permission collection means no permissions.
            if (Role == null || Role.Permissions is null)
                return false;

            // Links whose Permission is not loaded are skipped; the comparison ignores case, so
            // "editclient" matches "EditClient".
            return Role.Permissions.Any(rp => rp.Permission != null &&
                string.Equals(rp.Permission.Code, code, StringComparison.OrdinalIgnoreCase));
        }
    }
}
