/*
 * Role with a name, description and custom flag, its permission links and its users.
 */
namespace IxneNia.Models.Settings
{
    public class Role
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        /// <summary>
        /// The name "Администратор", in any letter case, makes User.HasPermission grant every code
        /// regardless of Permissions.
        /// </summary>
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsCustom { get; set; }

        public ICollection<RolePermission> Permissions { get; set; } = new List<RolePermission>();
        public List<User> Users { get; set; } = new();
    }
}
