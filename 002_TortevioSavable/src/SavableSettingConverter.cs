/*
 * A Newtonsoft.Json converter that writes a value as an object holding its type's full name and
 * its Data, and reads such an object back into the named type. Bool, int and string values are
 * read back as they are.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortevio.Savable
{
    public class SavableSettingConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return true;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var o = serializer.Deserialize(reader, objectType);
            if (o == null) return null;
            if (o is bool) return o;
            if (o is int) return o;
            if (o is string) return o;
            // Any other deserialized value is cast to JObject. The Type name is resolved through
            // the callback first and Type.GetType second, and an unknown name yields null.
            JObject converted = (JObject)o;
            string type = (string)converted.GetValue("Type");
            var value = converted.GetValue("Data");
            var objtype = SavableOptions.SavableCallback.GetTypeFromString(type);
            if (objtype == null)
                objtype = Type.GetType(type);
            if (objtype == null) return null;
            return value.ToObject(objtype);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var convertersexceptthis = serializer.Converters.Where(x => !(x is SavableSettingConverter)).ToArray();
            var converted = new JObject();
            converted.AddFirst(new JProperty("Type", value.GetType().FullName));
            converted.Add(new JProperty("Data", JToken.FromObject(value)));
            converted.WriteTo(writer, convertersexceptthis);
        }
    }
}
