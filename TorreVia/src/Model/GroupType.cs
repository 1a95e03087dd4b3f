/*
 * Holds the name of a group type, which User reads as its role name.
 */
namespace TorreVia.Model
{
    public class GroupType
    {
        public string Name { get; set; }
    }
}
