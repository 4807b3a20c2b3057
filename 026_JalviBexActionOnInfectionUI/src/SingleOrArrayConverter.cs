/*
 * Json.NET converter for List<T> properties that accepts either a JSON array or a single value,
 * and writes a one-item list back as that bare value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JalviBex.ActionOnInfectionUI
{
    internal class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(System.Type objectType) =>
            objectType == typeof(List<T>);

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>();
            }

            // A lone value such as 5 is wrapped as the one-item list [5].
            return new List<T> {token.ToObject<T>()};
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var rawList = (List<T>) value;
            // Lists with zero or several items are written as arrays.
            if (rawList.Count == 1)
            {
                value = rawList[0];
            }

            serializer.Serialize(writer, value);
        }

        public override bool CanWrite => true;
    }
}
