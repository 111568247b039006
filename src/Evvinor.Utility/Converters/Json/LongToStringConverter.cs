/*
 * Writes long and nullable long values as JSON strings, and reads them back from either strings or
 * numbers.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvinor.Utility.Converters.Json
{
    public sealed class LongToStringConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null becomes null for long? and 0 for long; otherwise Value<long> converts
            // the token, so "42" and 42 both read as 42.
            return reader.Value == null ?
                (typeof(long?).Equals(objectType) ? null : (long?)0) : JToken.ReadFrom(reader).Value<long>();
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(long).Equals(objectType) || typeof(long?).Equals(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToString());
        }
    }
}
