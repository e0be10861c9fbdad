/*
 * Records a free-text message that serves as the entry's title, with empty body text, normal color
 * and the "info" icon.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogInfo : LogBase
    {
        public string Info { get; set; }

        public override LogBase Clone()
        {
            return new LogInfo
            {
                Date = this.Date,
                App = this.App,
                Info = this.Info
            };
        }
        public override string GetIcon() => "info";
        public override LogColor GetColor() => LogColor.Normal;
        public override string GetTitle() => Info;
        /// <summary>
        /// Returns an empty string rather than null, unlike LogError.GetText.
        /// </summary>
        public override string GetText() => "";
    }
}
