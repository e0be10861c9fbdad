/*
 * Uses the same flat string map format as the Newtonsoft converter, built on Utf8JsonReader and
 * Utf8JsonWriter for System.Text.Json.
 */
using Exposer.Logging.Models;
using System;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Serialization
{
    public class LogBaseSystemTextJsonConverter : JsonConverter<LogBase>
    {

        /// <summary>
        /// Starts on the object's opening token and stops on its closing token, as System.Text.Json
        /// requires of a converter. GetString throws on number or boolean tokens, so every value
        /// must be a JSON string or null, which is what Write produces. Date is applied last
        /// because the entry exists only after Type is read.
        /// </summary>
        public override LogBase Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            LogBase log = null;
            string date = null;

            while (reader.Read())
            {
                if (reader.TokenType == JsonTokenType.EndObject) break;

                var name = reader.GetString();
                reader.Read();
                var value = reader.GetString();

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
            log.SetProperty("Date", date);
            return log;
        }

        public override void Write(Utf8JsonWriter writer, LogBase value, JsonSerializerOptions options)
        {
            var properties = value.GetProperties();

            writer.WriteStartObject();
            foreach (string key in properties.Keys)
            {
                writer.WritePropertyName(key);
                writer.WriteStringValue(properties[key]);

            }
            writer.WriteEndObject();
        }
    }
}
