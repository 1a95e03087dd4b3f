// Stand-in for the maker's MobileControls library, written from TorreVia's calls: Clone, a deep
// copy made by a JSON round trip (members marked [JsonIgnore] are not copied).
using Newtonsoft.Json;

namespace MobileControls.Common.Utils
{
    public static class JsonCloneExtension
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            TypeNameHandling = TypeNameHandling.None
        };

        public static T Clone<T>(this T source)
        {
            if (source == null) return default(T);
            string json = JsonConvert.SerializeObject(source, Settings);
            return JsonConvert.DeserializeObject<T>(json, Settings);
        }
    }
}
