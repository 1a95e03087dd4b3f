/*
 * Json.NET converter for a value type T that treats JSON null and the default value as the same
 * thing in both directions. Reading null gives default(T), for example 0 for int. Writing
 * default(T) emits null, so 0 round-trips through null. It applies only when the target type is
 * exactly T, not Nullable<T>.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace TorreVia.Common.Utils
{
    public class NullToDefaultConverter<T> : JsonConverter where T : struct
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(T);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            return (token == null || token.Type == JTokenType.Null) ? default(T) : token.ToObject(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (EqualityComparer<T>.Default.Equals((T)value, default(T)))
            {
                writer.WriteNull();
            }
            else
            {
                writer.WriteValue(value);
            }
        }
    }

}
