/*
 * Carries a screenshot as a Base64 string plus an Extension and renders it as an HTML img tag 320
 * pixels wide in Normal color. Clone copies the base Date and App and both strings.
 */
using System.Net;
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogScreenshot : LogBase
    {
        public string Base64 { get; set; }
        public string Extension { get; set; }

        public override LogBase Clone()
        {
            return new LogScreenshot()
            {
                Date = Date,
                App = App,
                Base64 = Base64,
                Extension = Extension
            };
        }

        public override string GetIcon() => "screenshot";

        public override LogColor GetColor() => LogColor.Normal;
        public override string GetTitle() => "Screenshot";
        public override string GetText()
        {
            // No prefix is added, so Base64 is used as the whole src value, and Extension plays no
            // part here. HtmlEncode escapes quotes in the value so it cannot end the attribute
            // early.
            return "<img src=\"" + WebUtility.HtmlEncode(Base64) + "\" width=\"320\">";
        }
    }       
}
