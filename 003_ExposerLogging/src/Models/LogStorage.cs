/*
 * Records total and free storage in bytes. It colors the entry by the share of space that is free,
 * and its text shows "free / total" in readable units. Clone copies the base Date and App and both
 * sizes.
 */
using System;
using Exposer.Logging.Serialization;
using Newtonsoft.Json;

namespace Exposer.Logging.Models
{
    [JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogStorage : LogBase
    {
        public long TotalStorage { get; set; }
        public long FreeStorage { get; set; }

        public override LogBase Clone()
        {
            return new LogStorage()
            {
                Date = Date,
                App = App,
                TotalStorage = TotalStorage,
                FreeStorage = FreeStorage
            };
        }

        public override string GetIcon() => "storage";
        public override LogColor GetColor()
        {
            var per = 0.0;
            // When TotalStorage is 0 or negative, per stays at 0, which avoids a division by zero
            // and yields Error.
            if (TotalStorage > 0)
                per = FreeStorage / (double)TotalStorage;

            // For example, 20 GB free of 100 GB gives 0.2, which is Warning. Exactly 0.3 is still
            // Warning, because the test is strict, while exactly 0.1 remains Warning and anything
            // below it is Error.
            if (per > 0.3)
                return LogColor.Good;
            if (per >= 0.1)
                return LogColor.Warning;

            return LogColor.Error;
        }
        public override string GetTitle() => "Storage";
        public override string GetText() => FormatBytes(FreeStorage) + " / " + FormatBytes(TotalStorage);

        private static string FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            // Each step divides by 1024 and moves to the next suffix, stopping at TB. So 1536
            // becomes 1.5 KB, values under 1024 stay in B, and anything beyond TB is shown as a
            // large TB number.
            for (i = 0; i < Suffix.Length - 1 && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }

            // The "0.##" format keeps at most two decimals and drops trailing zeros, so 2048 shows
            // as "2 KB".
            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }
    }
}
