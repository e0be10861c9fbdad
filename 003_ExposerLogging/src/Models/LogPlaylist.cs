/*
 * Records one playlist load. The title reports LoadTime and the text reports ItemCount and
 * TotalDuration, each printed as-is with "ms" appended to the times. The color is always Normal.
 * Clone copies the base Date and App and all three counters.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogPlaylist : LogBase
    {
        public long LoadTime { get; set; }
        public long ItemCount { get; set; }
        public long TotalDuration { get; set; }
        
        public override LogBase Clone()
        {
            return new LogPlaylist()
            {
                Date = Date,
                App = App,
                LoadTime = LoadTime,
                ItemCount = ItemCount,
                TotalDuration = TotalDuration
            };
        }

        public override string GetIcon() => "playlist";

        public override LogColor GetColor() => LogColor.Normal;
        public override string GetTitle() => "Playlist loaded in " + LoadTime.ToString() + "ms";
        /// <summary>
        /// For example, ItemCount 3 and TotalDuration 45000 give "3 items in playlist. Total
        /// duration of items: 45000ms".
        /// </summary>
        public override string GetText() => ItemCount.ToString() + " items in playlist. Total duration of items: " + TotalDuration.ToString() + "ms";
    }
}
