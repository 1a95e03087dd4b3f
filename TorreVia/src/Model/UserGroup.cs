/*
 * Names a group and links its type, whose name User uses as the role.
 */
namespace TorreVia.Model
{
    public class UserGroup
    {
        public string Name { get; set; }

        public GroupType GroupType { get; set; }
    }
}
