/*
 * Writes any log entry as a flat JSON object of string values taken from GetProperties. It reads
 * such an object back by creating the entry from its Type key and applying the other keys through
 * SetProperty.
 */
using Exposer.Logging.Models;
using Newtonsoft.Json;
using System;
using System.Reflection;

namespace Exposer.Logging.Serialization
{
    public class LogBaseNewtonsoftJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var properties = ((LogBase)value).GetProperties();

            writer.WriteStartObject();
            foreach (string key in properties.Keys)
            {
                writer.WritePropertyName(key);
                writer.WriteValue(properties[key]);

            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Reads name and value tokens in pairs until it reaches a token with no value, which is
        /// the closing brace. Type must come before every key except Date, because those keys are
        /// applied to the entry it creates. GetProperties writes Date, Type and then the rest,
        /// which meets this rule. Date is held back and applied once the entry exists.
        /// </summary>
        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            LogBase log = null;
            string date = null;
            // Values are read as the strings that were written, never as parsed dates.
            var dateParseHandling = reader.DateParseHandling;
            reader.DateParseHandling = DateParseHandling.None;

            while (reader.Read())
            {
                if (reader.Value == null) break;

                var name = reader.Value?.ToString();
                reader.Read();
                var value = reader.Value?.ToString();

                switch (name)
                {
                    case "Date":
                        date = value;
                        break;
                    case "Type":
                        log = LogBase.FromTypeString(value);
                        break;
                    default:
                        log.SetProperty(name, value);
                        break;
                }
            }
            // Restores the caller's setting so later reads on the same reader parse dates as
            // before.
            reader.DateParseHandling = dateParseHandling;
            log.SetProperty("Date", date);
            return log;
        }

        public override bool CanConvert(System.Type objectType)
        {
            return true;
        }
    }
}
