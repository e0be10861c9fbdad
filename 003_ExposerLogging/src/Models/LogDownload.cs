/*
 * Records one download attempt with its title, duration, byte count, success flag and error text,
 * and picks color and title from the success flag.
 */
using Newtonsoft.Json;
using Exposer.Logging.Serialization;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogDownload : LogBase
    {
        public string Title { get; set; }
        public long Time { get; set; }
        public long Bytes { get; set; }
        public bool Success { get; set; }

        public string Error { get; set; }

        /// <summary>
        /// Copies the base Date and App plus all five download properties.
        /// </summary>
        public override LogBase Clone()
        {
            return new LogDownload
            {
                Date = this.Date,
                App = this.App,
                Title = this.Title,
                Time = this.Time,
                Bytes = this.Bytes,
                Success = this.Success,
                Error = this.Error,
            };
        }
        public override string GetIcon() => "download";
        public override LogColor GetColor()
        {
            if (!Success) return LogColor.Error;
            return LogColor.Good;
        }
        public override string GetTitle()
        {
            // A failed download shows only title and time, e.g. "Unable to download 'a.mp4'
            // (350ms)". A success adds the byte count, e.g. "Successfully downloaded 'a.mp4'
            // (2048b) (350ms)".
            if (!Success) return string.Format("Unable to download '{0}' ({1}ms)", Title, Time);
            return string.Format("Successfully downloaded '{0}' ({1}b) ({2}ms)", Title, Bytes, Time);
        }
        public override string GetText() => Error;
    }
}
