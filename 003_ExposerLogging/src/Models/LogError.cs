/*
 * Records an error message with its stack trace. The message becomes the title, the body text is
 * null, and the stack trace is exposed only through the GetMore override.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Exposer.Logging.Serialization;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogError : LogBase
    {
        public string Error { get; set; }
        public string Stacktrace { get; set; }

        /// <summary>
        /// Copies the base Date and App plus the message and stack trace.
        /// </summary>
        public override LogBase Clone()
        {
            return new LogError
            {
                Date = this.Date,
                App = this.App,
                Error = this.Error,
                Stacktrace = this.Stacktrace
            };
        }
        public override string GetIcon() => "error";
        public override LogColor GetColor() => LogColor.Error;
        public override string GetTitle() => Error;
        public override string GetText() => null;
        public override string GetMore() => Stacktrace;
    }
}
