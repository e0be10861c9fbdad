/*
 * Records playback of one item. It is always shown in Normal color, with the item name as the
 * title and the duration as the text. Clone copies the base Date and App and the three item
 * fields.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogPlay : LogBase
    {
        public long ItemId { get; set; }
        public string ItemName { get; set; }
        public long ItemDuration { get; set; }

        public override LogBase Clone()
        {
            return new LogPlay()
            {
                Date = Date,
                App = App,
                ItemId = ItemId,
                ItemName = ItemName,
                ItemDuration = ItemDuration
            };
        }

        public override string GetIcon() => "play";

        public override LogColor GetColor() => LogColor.Normal;
        public override string GetTitle() => ItemName;
        /// <summary>
        /// The duration is printed as-is with "ms" appended, with no unit conversion, so 15000
        /// becomes "15000ms".
        /// </summary>
        public override string GetText() => ItemDuration.ToString() + "ms";
    }
}
