/*
 * Holds the result of one ping and renders it. A failure shows the Error message in Error color. A
 * success formats a reply line with address, bytes, time and TTL, and turns Warning once Time
 * passes 1000. Clone copies the base Date and App and every ping field.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogPing : LogBase
    {
        public string Address { get; set; }
        public long Bytes { get; set; }
        public long Time { get; set; }
        public long TTL { get; set; }
        public bool Success { get; set; }
        public string Error { get; set; }
        
        public override LogBase Clone()
        {
            return new LogPing()
            {
                Date = Date,
                App = App,
                Address = Address,
                Bytes = Bytes,
                Time = Time,
                TTL = TTL,
                Success = Success,
                Error = Error
            };
        }
        public override string GetIcon() => "ping";

        public override LogColor GetColor()
        {
            if (!Success)
                return LogColor.Error;
            // The comparison is strict, so a time of 1000 stays Good and 1001 becomes Warning.
            if (Time > 1000)
                return LogColor.Warning;
            return LogColor.Good;
        }
        public override string GetTitle()
        {
            if(!Success)
                return "Ping failed: " + Error;
            return string.Format("Reply from {0}: bytes={1} time={2}ms TTL={3}", Address.ToString(), Bytes, Time, TTL);
        }
        public override string GetText() => ""; 
    }
}
