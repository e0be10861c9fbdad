/*
 * Hands out a LogBase converter for any type it is asked about, so the attribute on each subclass
 * reuses the same flat-map converter.
 */
using Exposer.Logging.Models;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Serialization
{
    public class LogBaseSystemTextJsonConverterFactory : JsonConverterFactory
    {
        public override bool CanConvert(Type typeToConvert)
        {
            return true;
        }

        public override JsonConverter? CreateConverter(Type typeToConvert, JsonSerializerOptions options)
        {
            return new LogBaseSystemTextJsonConverter();
        }
    }
}
