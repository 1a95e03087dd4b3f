/*
 * Turns a file name such as "icon.png" into an integer resource id by dropping the extension and
 * reading the public field of that name on the given type by reflection. It returns 0 when no
 * field matches.
 */
namespace TorreVia.Droid.Renderers.Utils
{
    using System;
    using System.IO;
    using System.Linq;
    
    internal static class ResourceManagerEx
    {
        internal static int IdFromTitle(string title, Type type)
        {
            var name = Path.GetFileNameWithoutExtension(title);
            int id = GetId(type, name);
            return id;
        }

        private static int GetId(Type type, string propertyName)
        {
            var fieldInfos = type.GetFields();
            var field = fieldInfos.Select(p => p).FirstOrDefault(p => p.Name == propertyName);
            if (field != null)
                return (int)field.GetValue(type);

            return 0;
        }
    }
}
