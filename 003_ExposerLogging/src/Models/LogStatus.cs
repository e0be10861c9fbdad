/*
 * Records a connect or disconnect event together with its ConnectionId. Only Status Connected
 * gives Good and the title "Connected". Every other value, including Disconnected and an unset 0,
 * gives Error and "Disconnected". Clone copies the base fields, Status and ConnectionId.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogStatus : LogBase
    {
        public ExposerStatus Status { get; set; }
        public string ConnectionId { get; set; }

        public override LogBase Clone()
        {
            return new LogStatus()
            {
                Date = Date,
                App = App,
                Status = Status,
                ConnectionId = ConnectionId
            };
        }

        public override string GetIcon() => "status";

        public override LogColor GetColor() => (Status == ExposerStatus.Connected ? LogColor.Good : LogColor.Error);
        public override string GetTitle() => (Status == ExposerStatus.Connected ? "Connected" : "Disconnected");
        public override string GetText() => "";
    }
}
