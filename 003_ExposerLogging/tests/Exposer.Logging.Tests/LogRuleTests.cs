/*
 * Tests the rules that pick each record's colour, title, text, icon and timeline inclusion, along
 * with binary byte formatting, the two Date string forms, and how SetProperty applies or ignores
 * string keys. Records are built with only the fields a rule reads, so defaults such as a zero
 * total, an unset network type or a false Success are part of what is checked. The constructor
 * sets the invariant culture so decimal output is predictable.
 */
using System;
using System.Globalization;
using Exposer.Logging.Models;
using Xunit;

namespace Exposer.Logging.Tests
{
    public class LogRuleTests
    {
        public LogRuleTests()
        {
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// With totals of 1000, memory is Good above 40% free, Warning from 20% to 40% and Error
        /// below. Storage is Good above 30%, Warning from 10% to 30% and Error below.
        /// </summary>
        [Theory]
        [InlineData(401, 301, LogBase.LogColor.Good)]
        [InlineData(400, 300, LogBase.LogColor.Warning)]
        [InlineData(200, 100, LogBase.LogColor.Warning)]
        [InlineData(199, 99, LogBase.LogColor.Error)]
        public void FreeFractionBands(long freeMemory, long freeStorage, LogBase.LogColor expected)
        {
            Assert.Equal(expected, new LogMemory { TotalMemory = 1000, FreeMemory = freeMemory }.GetColor());
            Assert.Equal(expected, new LogStorage { TotalStorage = 1000, FreeStorage = freeStorage }.GetColor());
        }

        [Fact]
        public void NoTotalIsAnError()
        {
            // A zero total gives Error whatever the free amount.
            Assert.Equal(LogBase.LogColor.Error, new LogMemory { FreeMemory = 5 }.GetColor());
            Assert.Equal(LogBase.LogColor.Error, new LogStorage { FreeStorage = 5 }.GetColor());
        }

        /// <summary>
        /// Bands from the cases: below zero is Error, 0 is Warning, 12 to 39.9 is Good, 40 is
        /// Warning and 60 is Error. Parsing uses the invariant culture so the dot is read as the
        /// decimal point.
        /// </summary>
        [Theory]
        [InlineData("-0.1", LogBase.LogColor.Error)]
        [InlineData("0", LogBase.LogColor.Warning)]
        [InlineData("12", LogBase.LogColor.Good)]
        [InlineData("39.9", LogBase.LogColor.Good)]
        [InlineData("40", LogBase.LogColor.Warning)]
        [InlineData("60", LogBase.LogColor.Error)]
        public void TemperatureBands(string temperature, LogBase.LogColor expected)
        {
            Assert.Equal(expected, new LogTemperature { Temperature = decimal.Parse(temperature, CultureInfo.InvariantCulture) }.GetColor());
        }

        [Fact]
        public void FailureAndSlownessColours()
        {
            // A failed ping or download is Error whatever its time, and a successful ping turns
            // Warning only above 1000 ms. Failed titles carry the error text, or for downloads the
            // title and time.
            Assert.Equal(LogBase.LogColor.Error, new LogPing { Success = false, Time = 5000 }.GetColor());
            Assert.Equal("Ping failed: timeout", new LogPing { Success = false, Error = "timeout" }.GetTitle());
            Assert.Equal(LogBase.LogColor.Warning, new LogPing { Success = true, Time = 1001 }.GetColor());
            Assert.Equal(LogBase.LogColor.Good, new LogPing { Success = true, Time = 1000 }.GetColor());
            Assert.Equal(LogBase.LogColor.Error, new LogDownload { Success = false }.GetColor());
            Assert.Equal("Unable to download 'a.mp4' (5ms)", new LogDownload { Success = false, Title = "a.mp4", Time = 5 }.GetTitle());
            LogStatus status = new LogStatus { Status = ExposerStatus.Disconnected };
            Assert.Equal((LogBase.LogColor.Error, "Disconnected"), (status.GetColor(), status.GetTitle()));
        }

        [Fact]
        public void NetworkDisplayDependsOnTypeAndConnection()
        {
            LogNetwork lan = new LogNetwork { NetworkType = ExposerNetworkType.Lan, IP = "192.0.2.7", MAC = "00:11", Connected = true };
            // A connected LAN record with no strength set colours Error, has empty text and stays
            // out of the timeline.
            Assert.Equal(("LAN 192.0.2.7 00:11 (Connected)", "", LogBase.LogColor.Error, false), (lan.GetTitle(), lan.GetText(), lan.GetColor(), lan.IncludeInTimeline()));
            LogNetwork metered = new LogNetwork { NetworkType = ExposerNetworkType.Metered, IP = "192.0.2.7", MAC = "00:11" };
            Assert.Equal(("METERED 192.0.2.7 00:11", false), (metered.GetTitle(), metered.IncludeInTimeline()));
            // With no network type set, the title starts with UNKNOWN and keeps a trailing space.
            Assert.Equal("UNKNOWN 192.0.2.7 00:11 ", new LogNetwork { IP = "192.0.2.7", MAC = "00:11" }.GetTitle());
            // RSSI100 55 colours Warning and 10 colours Error; a disconnected or metered record
            // stays out of the timeline.
            LogNetwork wifi = new LogNetwork { NetworkType = ExposerNetworkType.Wifi, Strength = 55, MeasurementType = MeasurementTypes.RSSI100, Connected = false };
            Assert.Equal((LogBase.LogColor.Warning, false), (wifi.GetColor(), wifi.IncludeInTimeline()));
            Assert.Equal(LogBase.LogColor.Error, new LogNetwork { Strength = 10, MeasurementType = MeasurementTypes.RSSI100 }.GetColor());
        }

        [Fact]
        public void AppIconsGroupPlatforms()
        {
            // The Cordova player shares the android icon with the other Android players, JSClient
            // gets js, and the Android launcher falls through to other.
            Assert.Equal("android", new LogApp { App = ExposerAppTypes.Android_Player_Cordova }.GetIcon());
            Assert.Equal("js", new LogApp { App = ExposerAppTypes.JSClient }.GetIcon());
            Assert.Equal("other", new LogApp { App = ExposerAppTypes.Android_Launcher }.GetIcon());
        }

        /// <summary>
        /// Sizes below 1024 show whole bytes, and larger ones are divided by 1024 per unit, so 1536
        /// is 1.5 KB. TB is the largest unit used, so 1L &lt;&lt; 50 shows as 1024 TB.
        /// </summary>
        [Theory]
        [InlineData(0, "0 B")]
        [InlineData(1023, "1023 B")]
        [InlineData(1536, "1.5 KB")]
        [InlineData(5L << 30, "5 GB")]
        [InlineData(1L << 50, "1024 TB")]
        public void BytesAreFormattedInBinaryUnits(long bytes, string expected)
        {
            // Free and total use the same format, so equal values give 'x / x'.
            Assert.Equal(expected + " / " + expected, new LogMemory { FreeMemory = bytes, TotalMemory = bytes }.GetText());
            Assert.Equal(expected + " / " + expected, new LogStorage { FreeStorage = bytes, TotalStorage = bytes }.GetText());
        }

        [Fact]
        public void DateIsReadInBothFormsAndWrittenToHundredths()
        {
            LogInfo log = new LogInfo();

            // SetProperty reads both 'yyyy-MM-dd HH:mm:ss' and a compact 16-digit form whose last
            // two digits are hundredths. Writing truncates 456 ms to 45, and the Thai culture,
            // whose default calendar is Buddhist, must not change the output.
            log.SetProperty("Date", "2024-03-05 10:20:30");
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30), log.Date);

            log.SetProperty("Date", "2024030510203045");
            Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, 450), log.Date);

            log.Date = new DateTime(2024, 3, 5, 10, 20, 30, 456);
            Assert.Equal("2024030510203045", log.GetProperties()["Date"]);
            CultureInfo.CurrentCulture = new CultureInfo("th-TH");
            Assert.Equal("2024030510203045", log.GetProperties()["Date"]);
        }

        [Fact]
        public void UnknownTypeStringGivesNoRecord()
        {
            // An unknown or null type string returns null instead of throwing.
            Assert.Null(LogBase.FromTypeString("unknown"));
            Assert.Null(LogBase.FromTypeString(null));
        }

        [Fact]
        public void KeysOfOtherTypesAreIgnoredAndSharedKeysSetOnlyTheirOwn()
        {
            LogInfo info = new LogInfo { Info = "x" };
            // Keys of other record kinds, an unparseable number and an unknown key all leave a
            // LogInfo unchanged.
            info.SetProperty("Stacktrace", "at Main()");
            info.SetProperty("Strength", "not a number");
            info.SetProperty("Unknown", "y");
            Assert.Equal(new LogInfo { Info = "x" }.GetProperties(), info.GetProperties());

            LogPing ping = new LogPing();
            ping.SetProperty("Error", "timeout");
            // Success is set from '1', and numeric strings are parsed into the long fields.
            ping.SetProperty("Success", "1");
            ping.SetProperty("Bytes", "32");
            Assert.Equal(("timeout", true, 32L), (ping.Error, ping.Success, ping.Bytes));

            LogApp app = new LogApp();
            // The shared key Status sets each type's own enum from its number: 2 is Stop for
            // LogApp and Disconnected for LogStatus.
            app.SetProperty("Status", "2");
            LogStatus status = new LogStatus();
            status.SetProperty("Status", "2");
            Assert.Equal((ExposerAppStatus.Stop, ExposerStatus.Disconnected), (app.Status, status.Status));

            LogNetwork network = new LogNetwork();
            // Unlike Success, which took '1', Connected stays false when given 'true'.
            network.SetProperty("Connected", "true");
            Assert.False(network.Connected);
        }
    }
}
