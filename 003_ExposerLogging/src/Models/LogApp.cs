/*
 * Holds one application report (version, user agent, OS version, device ID, model and app status)
 * on top of the shared date and app type. It turns that report into the icon key, color, title and
 * text that the LogBase display methods expect. Both converter attributes send its JSON through
 * the flat key/value map in LogBase.GetProperties.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Exposer.Logging.Serialization;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogApp : LogBase
    {

        public string Version { get; set; }
        public string UserAgent { get; set; }
        public string OSVersion { get; set; }
        public string DeviceID { get; set; }
        public string Model { get; set; }
        public ExposerAppStatus Status { get; set; }

        /// <summary>
        /// Copies the base Date and App plus all six LogApp properties into a new instance, so
        /// changes to the copy leave this one unchanged.
        /// </summary>
        public override LogBase Clone()
        {
            return new LogApp
            {
                Date = this.Date,
                App = this.App,
                Version = this.Version,
                OSVersion = this.OSVersion,
                UserAgent = this.UserAgent,
                DeviceID = this.DeviceID,
                Model = this.Model,
                Status = this.Status
            };
        }
        public override string GetIcon()
        {
            // Several Android app types share one icon key, and any app type not listed here falls
            // through to "other".
            switch (App)
            {
                case ExposerAppTypes.JSClient:
                    return "js";
                case ExposerAppTypes.Android_Player:
                case ExposerAppTypes.Android_Player_Cordova:
                case ExposerAppTypes.Android_TV_Player:
                case ExposerAppTypes.Android_Player_Native:
                    return "android";
                case ExposerAppTypes.Windows_Player:
                    return "windows";
                case ExposerAppTypes.RaspberryPI_Player:
                    return "raspberrypi";

                case ExposerAppTypes.Tizen_Player:
                    return "tizen";
                case ExposerAppTypes.Server:
                    return "server";
                default: return "other";
            }
        }
        public override LogColor GetColor() => LogColor.Normal;
        public override string GetTitle() => App.ToString() + " " + Version;
        /// <summary>
        /// A null Model or OSVersion concatenates as an empty string, so the text still holds the
        /// status name and both separating spaces.
        /// </summary>
        public override string GetText() => Status.ToString() + " " + Model + " " + OSVersion;
    }
}
