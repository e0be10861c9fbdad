/*
 * Defines the shared base for every log entry and the flat string map that both JSON converters
 * read and write. GetProperties turns an entry into Date, Type and App keys followed by the keys
 * of its concrete type. On the way back, a converter calls FromTypeString with the Type value to
 * create an empty entry, then calls SetProperty once per key and applies Date last. GetTypeString
 * and FromTypeString must stay mirror images, and every key written by GetProperties needs a
 * matching case in SetProperty, or that value is dropped on read. Decimals and the compact date
 * use a fixed en-US culture so the text reads back the same on any machine.
 */
using Exposer.Logging.Serialization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;
using System.Text.Json;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverter))]
    public abstract class LogBase
    {
        /// <summary>
        /// Shared by formatting and parsing, so Frequency and Temperature always use '.' as the
        /// decimal separator and the compact date is read without depending on the thread's current
        /// culture.
        /// </summary>
        static CultureInfo enCulture = new CultureInfo("en-US");

        /// <summary>
        /// Severity for display, backed by long; values rise by ten from Normal to Error, so they
        /// order by severity when compared.
        /// </summary>
        public enum LogColor : long
        {
            Normal = 0,
            Good = 10,
            Warning = 20,
            Error = 30
        }

        /// <summary>
        /// Excluded by both serializers and absent from GetProperties, so it never survives a JSON
        /// round trip.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public string PairCode { get; set; }

        public DateTime Date { get; set; }
        public ExposerAppTypes App { get; set; }

        public abstract string GetIcon();
        public abstract LogColor GetColor();
        public abstract string GetTitle();
        public abstract string GetText();
        /// <summary>
        /// Default for types with no extra detail; LogError overrides it to return its stack trace.
        /// </summary>
        public virtual string GetMore() => null;

        /// <summary>
        /// Defaults to true; a subclass can override it to return false for its entries.
        /// </summary>
        public virtual bool IncludeInTimeline() => true;

        public abstract LogBase Clone();

        /// <summary>
        /// Builds the flat string map the converters write out. Date becomes 16 digits, down to
        /// hundredths of a second, with no separators; Type comes from GetTypeString and App is
        /// written as its integer value. The is-checks run in order, and the first match adds its
        /// keys and returns, so each entry gets at most one type's keys. A type that matches none
        /// keeps only the three shared keys. Dictionary.Add throws on a duplicate key, so the names
        /// within each branch must stay distinct.
        /// </summary>
        public Dictionary<string, string> GetProperties()
        {
            Dictionary<string, string> properties = new Dictionary<string, string>();
            properties.Add("Date", this.Date.ToString("yyyyMMddHHmmssff", enCulture));
            properties.Add("Type", GetTypeString());
            // Written as an int but read back with long.Parse in SetProperty, which accepts any
            // int text.
            properties.Add("App", ((int)App).ToString());

            if (this is LogInfo)
            {
                properties.Add("Info", ((LogInfo)this).Info); return properties;
            }
            else if (this is LogError)
            {
                properties.Add("Error", ((LogError)this).Error);
                properties.Add("Stacktrace", ((LogError)this).Stacktrace); return properties;
            }
            else if (this is LogMemory)
            {
                // Default long formatting has no group separators, so long.Parse in SetProperty
                // reads these back unchanged.
                properties.Add("TotalMemory", ((LogMemory)this).TotalMemory.ToString());
                properties.Add("FreeMemory", ((LogMemory)this).FreeMemory.ToString()); return properties;
            }
            else if (this is LogApp)
            {
                properties.Add("Version", ((LogApp)this).Version);
                properties.Add("OSVersion", ((LogApp)this).OSVersion);
                properties.Add("UserAgent", ((LogApp)this).UserAgent);
                properties.Add("DeviceID", ((LogApp)this).DeviceID);
                properties.Add("Model", ((LogApp)this).Model);
                // LogApp and LogStatus both use the key "Status"; SetProperty tells them apart by
                // the entry's type, not by the key.
                properties.Add("Status", ((long)((LogApp)this).Status).ToString());
                return properties;
            }
            else if (this is LogStatus)
            {
                // Written as an int here and as a long for LogApp; both are read back through
                // long.Parse.
                properties.Add("Status", ((int)((LogStatus)this).Status).ToString());
                properties.Add("ConnectionId", ((LogStatus)this).ConnectionId); return properties;
            }
            else if (this is LogScreenshot)
            {
                properties.Add("Base64", ((LogScreenshot)this).Base64);
                properties.Add("Extension", ((LogScreenshot)this).Extension);
                return properties;
            }
            else if (this is LogNetwork)
            {
                properties.Add("NetworkType", ((int)((LogNetwork)this).NetworkType).ToString());
                properties.Add("NetworkName", ((LogNetwork)this).NetworkName);
                properties.Add("IP", ((LogNetwork)this).IP);
                properties.Add("MAC", ((LogNetwork)this).MAC);
                properties.Add("Strength", ((LogNetwork)this).Strength.ToString(enCulture));
                properties.Add("MeasurementType", ((int)((LogNetwork)this).MeasurementType).ToString());
                // Written with en-US and read back with decimal.Parse under the same culture, so a
                // value like 2.4 round-trips as "2.4" on any machine.
                properties.Add("Frequency", ((LogNetwork)this).Frequency.ToString(enCulture));
                // Booleans are stored as "1" or "0"; SetProperty treats only "1" as true, so any
                // other text reads back as false.
                properties.Add("Connected", ((LogNetwork)this).Connected ? "1" : "0");
                return properties;
            }
            else if (this is LogPlay)
            {
                properties.Add("ItemId", ((LogPlay)this).ItemId.ToString());
                properties.Add("ItemName", ((LogPlay)this).ItemName);
                properties.Add("ItemDuration", ((LogPlay)this).ItemDuration.ToString());
                return properties;
            }
            else if (this is LogPlaylist)
            {
                properties.Add("LoadTime", ((LogPlaylist)this).LoadTime.ToString());
                properties.Add("ItemCount", ((LogPlaylist)this).ItemCount.ToString());
                properties.Add("TotalDuration", ((LogPlaylist)this).TotalDuration.ToString());
                return properties;
            }
            else if (this is LogTemperature)
            {
                properties.Add("Temperature", ((LogTemperature)this).Temperature.ToString(enCulture));
                return properties;
            }
            else if (this is LogStorage)
            {
                properties.Add("TotalStorage", ((LogStorage)this).TotalStorage.ToString());
                properties.Add("FreeStorage", ((LogStorage)this).FreeStorage.ToString());
                return properties;
            }
            else if (this is LogPing)
            {
                var log = (LogPing)this;
                properties.Add("Success", log.Success ? "1" : "0");
                properties.Add("Error", log.Error);
                properties.Add("Address", log.Address);
                properties.Add("Bytes", log.Bytes.ToString());
                properties.Add("Time", log.Time.ToString());
                properties.Add("TTL", log.TTL.ToString());
                return properties;
            }
            else if (this is LogDownload)
            {
                var log = (LogDownload)this;
                properties.Add("Success", log.Success ? "1" : "0");
                properties.Add("Error", log.Error);
                properties.Add("Title", log.Title);
                properties.Add("Time", log.Time.ToString());
                properties.Add("Bytes", log.Bytes.ToString());
                return properties;
            }

            // Reached only when the entry's type matches none of the checks above.
            return properties;
        }

        /// <summary>
        /// Matches the exact runtime type, unlike the is-checks in GetProperties. A class derived
        /// from one of these types therefore gets null here, and FromTypeString returns null for
        /// it.
        /// </summary>
        public string GetTypeString()
        {
            var type = this.GetType();
            if (type == typeof(LogInfo)) return "info";
            else if (type == typeof(LogError)) return "error";
            else if (type == typeof(LogMemory)) return "memory";
            else if (type == typeof(LogApp)) return "app";
            else if (type == typeof(LogStatus)) return "status";
            else if (type == typeof(LogScreenshot)) return "screenshot";
            else if (type == typeof(LogNetwork)) return "network";
            else if (type == typeof(LogPlay)) return "play";
            else if (type == typeof(LogPlaylist)) return "playlist";
            else if (type == typeof(LogTemperature)) return "temperature";
            else if (type == typeof(LogStorage)) return "storage";
            else if (type == typeof(LogPing)) return "ping";
            else if (type == typeof(LogDownload)) return "download";
            return null;
        }
        /// <summary>
        /// Applies one serialized key to this entry. Keys shared by several types (Error, Status,
        /// Success, Bytes, Time) are routed by checking this entry's type. A key that names another
        /// type's property, or that is unknown, is ignored. Numeric values go through long.Parse or
        /// decimal.Parse, so empty, null or non-numeric text throws instead of leaving a default.
        /// </summary>
        public void SetProperty(string name, string value)
        {
            switch (name)
            {
                case "Date":
                    // A value containing ':' is taken as a readable date and parsed with the
                    // current culture. Anything else must match exactly the 16-digit form that
                    // GetProperties writes, or ParseExact throws. A null value throws at Contains,
                    // so every read needs a Date key.
                    if (value.Contains(":")) this.Date = DateTime.Parse(value);
                    else this.Date = DateTime.ParseExact(value, "yyyyMMddHHmmssff", enCulture);
                    break;
                case "App":
                    // Any numeric code is accepted, including one with no named ExposerAppTypes
                    // member, since an enum cast does no range check.
                    this.App = (ExposerAppTypes)long.Parse(value);
                    break;
                case "Info":
                    if (this is LogInfo) ((LogInfo)this).Info = value;
                    break;
                case "Error":
                    if (this is LogError) ((LogError)this).Error = value;
                    if (this is LogPing) ((LogPing)this).Error = value;
                    if (this is LogDownload) ((LogDownload)this).Error = value;
                    break;
                case "Stacktrace":
                    if (this is LogError) ((LogError)this).Stacktrace = value;
                    break;
                case "TotalMemory":
                    if (this is LogMemory) ((LogMemory)this).TotalMemory = long.Parse(value);
                    break;
                case "FreeMemory":
                    if (this is LogMemory) ((LogMemory)this).FreeMemory = long.Parse(value);
                    break;
                case "Version":
                    if (this is LogApp) ((LogApp)this).Version = value;
                    break;
                case "OSVersion":
                    if (this is LogApp) ((LogApp)this).OSVersion = value;
                    break;
                case "UserAgent":
                    if (this is LogApp) ((LogApp)this).UserAgent = value;
                    break;
                case "DeviceID":
                    if (this is LogApp) ((LogApp)this).DeviceID = value;
                    break;
                case "Model":
                    if (this is LogApp) ((LogApp)this).Model = value;
                    break;
                case "Status":
                    // Parsed as a long and cast to the status enum of whichever of the two types
                    // this entry is.
                    if (this is LogApp) ((LogApp)this).Status = (ExposerAppStatus)long.Parse(value);
                    if (this is LogStatus) ((LogStatus)this).Status = (ExposerStatus)long.Parse(value);
                    break;
                case "ConnectionId":
                    if (this is LogStatus) ((LogStatus)this).ConnectionId = value;
                    break;
                case "Base64":
                    if (this is LogScreenshot) ((LogScreenshot)this).Base64 = value;
                    break;
                case "Extension":
                    if (this is LogScreenshot) ((LogScreenshot)this).Extension = value;
                    break;
                case "NetworkType":
                    if (this is LogNetwork) ((LogNetwork)this).NetworkType = (ExposerNetworkType)long.Parse(value);
                    break;
                case "NetworkName":
                    if (this is LogNetwork) ((LogNetwork)this).NetworkName = value;
                    break;
                case "IP":
                    if (this is LogNetwork) ((LogNetwork)this).IP = value;
                    break;
                case "MAC":
                    if (this is LogNetwork) ((LogNetwork)this).MAC = value;
                    break;
                case "Strength":
                    if (this is LogNetwork) ((LogNetwork)this).Strength = long.Parse(value);
                    break;
                case "MeasurementType":
                    if (this is LogNetwork) ((LogNetwork)this).MeasurementType = (MeasurementTypes)long.Parse(value);
                    break;
                case "Frequency":
                    // Uses en-US to match GetProperties, so "2.4" is read as two point four
                    // whatever the current culture.
                    if (this is LogNetwork) ((LogNetwork)this).Frequency = decimal.Parse(value, enCulture);
                    break;
                case "Connected":
                    // Only the exact text "1" gives true; "true", "0" and null all give false.
                    if (this is LogNetwork) ((LogNetwork)this).Connected = value == "1";
                    break;
                case "ItemId":
                    if (this is LogPlay) ((LogPlay)this).ItemId = long.Parse(value);
                    break;
                case "ItemName":
                    if (this is LogPlay) ((LogPlay)this).ItemName = value;
                    break;
                case "ItemDuration":
                    if (this is LogPlay) ((LogPlay)this).ItemDuration = long.Parse(value);
                    break;
                case "LoadTime":
                    if (this is LogPlaylist) ((LogPlaylist)this).LoadTime = long.Parse(value);
                    break;
                case "ItemCount":
                    if (this is LogPlaylist) ((LogPlaylist)this).ItemCount = long.Parse(value);
                    break;
                case "TotalDuration":
                    if (this is LogPlaylist) ((LogPlaylist)this).TotalDuration = long.Parse(value);
                    break;
                case "Temperature":
                    if (this is LogTemperature) ((LogTemperature)this).Temperature = decimal.Parse(value, enCulture);
                    break;
                case "TotalStorage":
                    if (this is LogStorage) ((LogStorage)this).TotalStorage = long.Parse(value);
                    break;
                case "FreeStorage":
                    if (this is LogStorage) ((LogStorage)this).FreeStorage = long.Parse(value);
                    break;
                case "Success":
                    if (this is LogPing) ((LogPing)this).Success = value == "1";
                    if (this is LogDownload) ((LogDownload)this).Success = value == "1";
                    break;
                case "Address":
                    if (this is LogPing) ((LogPing)this).Address = value;
                    break;
                case "Bytes":
                    if (this is LogPing) ((LogPing)this).Bytes = long.Parse(value);
                    if (this is LogDownload) ((LogDownload)this).Bytes = long.Parse(value);
                    break;
                case "Time":
                    if (this is LogPing) ((LogPing)this).Time = long.Parse(value);
                    if (this is LogDownload) ((LogDownload)this).Time = long.Parse(value);
                    break;
                case "TTL":
                    if (this is LogPing) ((LogPing)this).TTL = long.Parse(value);
                    break;
                case "Title":
                    if (this is LogDownload) ((LogDownload)this).Title = value;
                    break;
            }
        }
        /// <summary>
        /// Inverse of GetTypeString: returns a new, empty entry for each known type key and null
        /// for any other text, including null. Converters call this for the Type key before
        /// applying the remaining keys to the entry it returns.
        /// </summary>
        public static LogBase FromTypeString(string type)
        {
            switch (type)
            {
                case "info": return new LogInfo();
                case "error": return new LogError();
                case "memory": return new LogMemory();
                case "app": return new LogApp();
                case "status": return new LogStatus();
                case "screenshot": return new LogScreenshot();
                case "network": return new LogNetwork();
                case "play": return new LogPlay();
                case "playlist": return new LogPlaylist();
                case "temperature": return new LogTemperature();
                case "storage": return new LogStorage();
                case "ping": return new LogPing();
                case "download": return new LogDownload();
            }
            return null;
        }
    }
}
