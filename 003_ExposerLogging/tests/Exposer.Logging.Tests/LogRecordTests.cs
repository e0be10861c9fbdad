/*
 * Tests the log record model: each record kind's display output, JSON round trips through
 * Newtonsoft.Json and System.Text.Json in both directions, cloning, and the Wi-Fi strength scale.
 * Records supplies one record of each kind with all fields set. AssertSameRecords compares lists
 * by concrete type, by the string map from GetProperties and by Date, so a round trip must keep
 * all three. The constructor sets the invariant culture so formatted numbers are predictable, and
 * tests that need another culture set it themselves.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Exposer.Logging.Models;
using Newtonsoft.Json;
using Xunit;

namespace Exposer.Logging.Tests
{
    public class LogRecordTests
    {
        /// <summary>
        /// The 450 ms part fits the hundredths that the Date string keeps, so this value
        /// round-trips exactly.
        /// </summary>
        static readonly DateTime When = new DateTime(2024, 3, 5, 10, 20, 30, 450);

        public LogRecordTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// One record of every type, each field set.
        /// </summary>
        public static List<LogBase> Records() => new List<LogBase>
        {
            new LogInfo { Date = When, App = ExposerAppTypes.Server, Info = "Started" },
            new LogError { Date = When, App = ExposerAppTypes.JSClient, Error = "Boom", Stacktrace = "at Main()" },
            new LogMemory { Date = When, App = ExposerAppTypes.Windows_Player, TotalMemory = 1000, FreeMemory = 500 },
            new LogApp { Date = When, App = ExposerAppTypes.Android_Player_Native, Version = "2.1", OSVersion = "11", UserAgent = "UA", DeviceID = "D1", Model = "M", Status = ExposerAppStatus.Start },
            new LogStatus { Date = When, App = ExposerAppTypes.Web_Player, Status = ExposerStatus.Connected, ConnectionId = "c1" },
            new LogScreenshot { Date = When, App = ExposerAppTypes.Tizen_Player, Base64 = "data:image/png;base64,AA==", Extension = "png" },
            new LogNetwork { Date = When, App = ExposerAppTypes.Android_TV_Player, NetworkType = ExposerNetworkType.Wifi, NetworkName = "Lobby", IP = "192.0.2.7", MAC = "00:11", Strength = -55, MeasurementType = MeasurementTypes.dBm, Frequency = 5.18m, Connected = true },
            new LogPlay { Date = When, App = ExposerAppTypes.Android_Player, ItemId = 7, ItemName = "Intro", ItemDuration = 1500 },
            new LogPlaylist { Date = When, App = ExposerAppTypes.Android_Player, LoadTime = 120, ItemCount = 3, TotalDuration = 9000 },
            new LogTemperature { Date = When, App = ExposerAppTypes.RaspberryPI_Player, Temperature = 41.25m },
            new LogStorage { Date = When, App = ExposerAppTypes.ChromeOS_Player, TotalStorage = 1000, FreeStorage = 200 },
            new LogPing { Date = When, App = ExposerAppTypes.Other, Success = true, Address = "host.local", Bytes = 32, Time = 12, TTL = 64, Error = "none" },
            new LogDownload { Date = When, App = ExposerAppTypes.Android_Player_Cordova, Success = true, Title = "a.mp4", Time = 300, Bytes = 2048, Error = "none" }
        };

        static void AssertSameRecords(List<LogBase> expected, List<LogBase> actual)
        {
            // Types are compared first, so a wrong kind is reported before any property
            // difference. Date is compared as a DateTime in addition to its string in
            // GetProperties.
            Assert.Equal(expected.Select(l => l.GetType()), actual.Select(l => l.GetType()));
            Assert.Equal(expected.Select(l => l.GetProperties()), actual.Select(l => l.GetProperties()));
            Assert.Equal(expected.Select(l => l.Date), actual.Select(l => l.Date));
        }

        [Fact]
        public void EveryTypeDisplaysItsFields()
        {
            // One tuple per record, in Records order: icon, colour, title and text. The error's
            // text is null while the info's is empty, 41.25 degrees shows as 41.3°C with one
            // decimal, and memory and storage show free before total.
            var expected = new (string, LogBase.LogColor, string, string)[]
            {
                ("info", LogBase.LogColor.Normal, "Started", ""),
                ("error", LogBase.LogColor.Error, "Boom", null),
                ("memory", LogBase.LogColor.Good, "Memory", "500 B / 1000 B"),
                ("android", LogBase.LogColor.Normal, "Android_Player_Native 2.1", "Start M 11"),
                ("status", LogBase.LogColor.Good, "Connected", ""),
                ("screenshot", LogBase.LogColor.Normal, "Screenshot", "<img src=\"data:image/png;base64,AA==\" width=\"320\">"),
                ("network", LogBase.LogColor.Good, "SSID Lobby 00:11(Connected)", "-55 dBm"),
                ("play", LogBase.LogColor.Normal, "Intro", "1500ms"),
                ("playlist", LogBase.LogColor.Normal, "Playlist loaded in 120ms", "3 items in playlist. Total duration of items: 9000ms"),
                ("temperature", LogBase.LogColor.Warning, "Temperature", "41.3°C"),
                ("storage", LogBase.LogColor.Warning, "Storage", "200 B / 1000 B"),
                ("ping", LogBase.LogColor.Good, "Reply from host.local: bytes=32 time=12ms TTL=64", ""),
                ("download", LogBase.LogColor.Good, "Successfully downloaded 'a.mp4' (2048b) (300ms)", "none")
            };
            List<LogBase> logs = Records();

            Assert.Equal(expected, logs.Select(l => (l.GetIcon(), l.GetColor(), l.GetTitle(), l.GetText())));
            // Only the error record returns a GetMore value, its stack trace; every other sample
            // record returns null.
            Assert.Equal(new[] { "at Main()" }, logs.Select(l => l.GetMore()).Where(m => m != null));
            // Every sample record, including the connected Wi-Fi network, is included in the
            // timeline.
            Assert.All(logs, l => Assert.True(l.IncludeInTimeline()));
        }

        [Fact]
        public void NewtonsoftWritesAndReadsAMixedList()
        {
            // Decimals and negative numbers are written in one fixed culture, whatever the machine's.
            CultureInfo.CurrentCulture = new CultureInfo("sv-SE");
            List<LogBase> logs = Records();

            string json = JsonConvert.SerializeObject(logs);

            // Both numbers appear as quoted JSON strings, with a dot and a plain minus sign.
            Assert.Contains("\"Frequency\":\"5.18\"", json);
            Assert.Contains("\"Strength\":\"-55\"", json);
            AssertSameRecords(logs, JsonConvert.DeserializeObject<List<LogBase>>(json));
            // Strings that look like ISO dates are read as they were written.
            var iso = (LogInfo)JsonConvert.DeserializeObject<LogBase>("{\"Type\":\"info\",\"Date\":\"2024-03-05T10:20:30.45\",\"Info\":\"2024-03-05T10:20:30\"}");
            Assert.Equal((When, "2024-03-05T10:20:30"), (iso.Date, iso.Info));
        }

        [Fact]
        public void SystemTextJsonWritesAndReadsAndEachLibraryReadsTheOther()
        {
            List<LogBase> logs = Records();

            string json = System.Text.Json.JsonSerializer.Serialize(logs);

            // Covers both same-library round trips and both cross directions, so the two libraries
            // must agree on the JSON layout.
            AssertSameRecords(logs, System.Text.Json.JsonSerializer.Deserialize<List<LogBase>>(json));
            AssertSameRecords(logs, JsonConvert.DeserializeObject<List<LogBase>>(json));
            AssertSameRecords(logs, System.Text.Json.JsonSerializer.Deserialize<List<LogBase>>(JsonConvert.SerializeObject(logs)));

            LogNetwork network = (LogNetwork)logs[6];
            // Serializing through the static type LogNetwork rather than LogBase must still read
            // back every property.
            LogNetwork single = System.Text.Json.JsonSerializer.Deserialize<LogNetwork>(System.Text.Json.JsonSerializer.Serialize(network));
            Assert.Equal(network.GetProperties(), single.GetProperties());
        }

        [Fact]
        public void CloneCopiesEveryField()
        {
            List<LogBase> logs = Records();

            // Each clone must have the same concrete type, properties and Date as its source, and
            // NotSame checks it is a new instance.
            List<LogBase> clones = logs.Select(l => l.Clone()).ToList();

            AssertSameRecords(logs, clones);
            Assert.All(logs.Zip(clones), p => Assert.NotSame(p.First, p.Second));
        }

        /// <summary>
        /// Boundaries from the cases: on dBm, -30 is Excelent, -31 to -67 VeryGood, -70 Okay and
        /// -71 NotGood. On RSSI100, 90 is Excelent, 89 VeryGood, 50 Okay and 49 NotGood. On
        /// RSSI255, 200 is Excelent, 150 VeryGood, 149 Okay, 99 NotGood and 0 Unknown. An undefined
        /// scale value 9 gives Unknown.
        /// </summary>
        [Theory]
        [InlineData(MeasurementTypes.dBm, -30, WifiStrength.Excelent)]
        [InlineData(MeasurementTypes.dBm, -31, WifiStrength.VeryGood)]
        [InlineData(MeasurementTypes.dBm, -67, WifiStrength.VeryGood)]
        [InlineData(MeasurementTypes.dBm, -70, WifiStrength.Okay)]
        [InlineData(MeasurementTypes.dBm, -71, WifiStrength.NotGood)]
        [InlineData(MeasurementTypes.RSSI100, 90, WifiStrength.Excelent)]
        [InlineData(MeasurementTypes.RSSI100, 89, WifiStrength.VeryGood)]
        [InlineData(MeasurementTypes.RSSI100, 50, WifiStrength.Okay)]
        [InlineData(MeasurementTypes.RSSI100, 49, WifiStrength.NotGood)]
        [InlineData(MeasurementTypes.RSSI255, 200, WifiStrength.Excelent)]
        [InlineData(MeasurementTypes.RSSI255, 150, WifiStrength.VeryGood)]
        [InlineData(MeasurementTypes.RSSI255, 149, WifiStrength.Okay)]
        [InlineData(MeasurementTypes.RSSI255, 99, WifiStrength.NotGood)]
        [InlineData(MeasurementTypes.RSSI255, 0, WifiStrength.Unknown)]
        [InlineData((MeasurementTypes)9, 50, WifiStrength.Unknown)]
        public void StrengthFollowsTheScale(MeasurementTypes scale, long strength, WifiStrength expected)
        {
            // Only MeasurementType and Strength are set; every other field keeps its default.
            Assert.Equal(expected, new LogNetwork { MeasurementType = scale, Strength = strength }.GetStrength());
        }
    }
}
