/*
 * Records one temperature reading in degrees Celsius. It colors the value in bands that are good
 * in the middle and worse at both ends, and shows it with one decimal. Clone copies the base Date
 * and App and the value.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogTemperature : LogBase
    {
        public decimal Temperature { get; set; }

        public override LogBase Clone()
        {
            return new LogTemperature()
            {
                Date = Date,
                App = App,
                Temperature = Temperature
            };
        }
        public override string GetIcon() => "temperature";

        public override LogColor GetColor()
        {

            // Below 0 is Error, 0 to under 12 is Warning, 12 to under 40 is Good, 40 to under 60
            // is Warning, and 60 or above is Error. For example, 39.9 is Good while 40 is Warning.
            if (Temperature < 0)
                return LogColor.Error;
            if (Temperature < 12)
                return LogColor.Warning;
            if (Temperature < 40)
                return LogColor.Good;
            if (Temperature < 60)
                return LogColor.Warning;
            return LogColor.Error;
        }
        public override string GetTitle() => "Temperature";
        /// <summary>
        /// "#0.0" always shows one decimal using the current culture's separator, so 5 becomes
        /// "5.0°C" and 37.24 becomes "37.2°C".
        /// </summary>
        public override string GetText() => Temperature.ToString("#0.0") + "°C";
    }
}
