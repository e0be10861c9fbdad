/*
 * Holds one observation of a network interface and turns it into display data. GetStrength sorts
 * the raw Strength into a quality band using the scale named by MeasurementType. GetColor maps
 * that band to a LogColor, and GetTitle and GetText build their strings according to NetworkType.
 * IncludeInTimeline admits only connected Wifi entries. Clone copies the base Date and App and
 * every network property.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    /// <summary>
    /// Serialization with both Newtonsoft.Json and System.Text.Json goes through the converter
    /// types named here instead of the default contract.
    /// </summary>
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogNetwork : LogBase
    {
        public ExposerNetworkType NetworkType { get; set; }
        public string NetworkName { get; set; }

        public string IP { get; set; }
        public string MAC { get; set; }

        /// <summary>
        /// Strength is read against the scale set in MeasurementType, and GetStrength treats 0 as
        /// "no reading".
        /// </summary>
        public long Strength { get; set; }
        public MeasurementTypes MeasurementType { get; set; }

        public decimal Frequency { get; set; }

        public bool Connected { get; set; }

        public WifiStrength GetStrength()
        {
            // The zero check runs before the scale is looked at, so 0 gives Unknown on every
            // scale, even dBm, where 0 would otherwise pass the -30 test.
            if (Strength == 0)
                return WifiStrength.Unknown;

            switch (MeasurementType)
            {
                // dBm values are negative and get stronger toward zero. For example, -50 fails the
                // -30 test but passes -67, so it is VeryGood; -68 to -70 is Okay, and -71 or lower
                // is NotGood.
                case MeasurementTypes.dBm:
                    if (Strength >= -30)
                        return WifiStrength.Excelent;
                    if (Strength >= -67)
                        return WifiStrength.VeryGood;
                    if (Strength >= -70)
                        return WifiStrength.Okay;
                    return WifiStrength.NotGood;
                // On the 0–100 scale, 75 fails the 90 test but passes 60, giving VeryGood.
                case MeasurementTypes.RSSI100:
                    if (Strength >= 90)
                        return WifiStrength.Excelent;
                    if (Strength >= 60)
                        return WifiStrength.VeryGood;
                    if (Strength >= 50)
                        return WifiStrength.Okay;
                    return WifiStrength.NotGood;
                // On the 0–255 scale, 120 passes only the 100 test, giving Okay.
                case MeasurementTypes.RSSI255:
                    if (Strength >= 200)
                        return WifiStrength.Excelent;
                    if (Strength >= 150)
                        return WifiStrength.VeryGood;
                    if (Strength >= 100)
                        return WifiStrength.Okay;
                    return WifiStrength.NotGood;
            }
            // A MeasurementType that is not one of the three members, such as an unset property
            // holding 0, falls through to Unknown.
            return WifiStrength.Unknown;
        }

        public override LogBase Clone()
        {
            return new LogNetwork()
            {
                Date = Date,
                App = App,
                NetworkName = NetworkName,
                NetworkType = NetworkType,
                IP = IP,
                MAC = MAC,
                Strength = Strength,
                MeasurementType = MeasurementType,
                Frequency = Frequency,
                Connected = Connected
            };
        }
        public override string GetIcon() => "network";

        public override LogColor GetColor()
        {
            // GetStrength never returns Unusable, and Unknown has no case here, so it falls
            // through to the final return.
            switch (GetStrength())
            {
                case WifiStrength.Excelent:
                    return LogColor.Good;
                case WifiStrength.VeryGood:
                    return LogColor.Good;
                case WifiStrength.Okay:
                    return LogColor.Warning;
                case WifiStrength.NotGood:
                    return LogColor.Error;
                case WifiStrength.Unusable:
                    return LogColor.Error;
            }
            // Unknown ends here as Error, which includes a zero Strength and an unset
            // MeasurementType.
            return LogColor.Error;
        }

        public override string GetTitle()
        {
            switch (NetworkType)
            {
                case ExposerNetworkType.Lan:
                    return "LAN " + IP + " " + MAC + " " + (Connected ? "(Connected)" : "");
                case ExposerNetworkType.Wifi:
                    // Wifi titles show the SSID from NetworkName where the other types show the
                    // IP.
                    return "SSID " + NetworkName + " " + MAC + (Connected ? "(Connected)" : "");
                case ExposerNetworkType.Metered:
                    return "METERED " + IP + " " + MAC + (Connected ? "(Connected)" : "");
            }
            // A NetworkType outside the enum, such as an unset 0, gets "UNKNOWN" and no connection
            // marker.
            return "UNKNOWN " + IP + " " + MAC + " ";
        }
        public override string GetText()
        {
            switch (NetworkType)
            {
                case ExposerNetworkType.Lan:
                    return "";
                case ExposerNetworkType.Wifi:
                    // Only Wifi entries get body text, built from the raw number and the scale's
                    // enum name, for example "-55 dBm".
                    return Strength.ToString() + " " + MeasurementType.ToString();
                case ExposerNetworkType.Metered:
                    return "";
            }
            return "";
        }

        /// <summary>
        /// Only entries that are both Wifi and Connected pass, so LAN, Metered and disconnected
        /// Wifi entries are all kept out.
        /// </summary>
        public override bool IncludeInTimeline()
        {
            if (NetworkType != ExposerNetworkType.Wifi)
                return false;

            if (!Connected)
                return false;

            return true;
        }
    }
}
