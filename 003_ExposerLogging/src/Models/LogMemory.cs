/*
 * Records total and free memory in bytes, colors the entry by the free fraction and shows both
 * amounts in readable units.
 */
using System;
using Newtonsoft.Json;
using Exposer.Logging.Serialization;
using System.Text.Json.Serialization;

namespace Exposer.Logging.Models
{
    [Newtonsoft.Json.JsonConverter(typeof(LogBaseNewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(LogBaseSystemTextJsonConverterFactory))]
    public class LogMemory : LogBase
    {
        public override LogBase Clone()
        {
            return new LogMemory
            {
                Date = this.Date,
                App = this.App,
                TotalMemory = this.TotalMemory,
                FreeMemory = this.FreeMemory
            };
        }

        public long TotalMemory { get; set; }
        public long FreeMemory { get; set; }
        public override string GetIcon() => "memory";
        /// <summary>
        /// Above 0.4 free is Good, 0.2 to 0.4 is Warning and below that is Error; e.g. 3 of 8 GB
        /// free gives 0.375, which is Warning. A zero or negative total leaves the fraction at 0,
        /// which reads as Error.
        /// </summary>
        public override LogColor GetColor()
        {
            double fraction = 0;
            if (TotalMemory > 0) fraction = (double)FreeMemory / TotalMemory;

            if (fraction > 0.4) return LogColor.Good;
            else if (fraction >= 0.2) return LogColor.Warning;
            return LogColor.Error;
        }
        public override string GetTitle() => "Memory";
        public override string GetText()
        {
            return FormatBytes(FreeMemory) + " / " + FormatBytes(TotalMemory);
        }
        /// <summary>
        /// Divides by 1024 until the value is below 1024 or TB is reached, and formats with up to
        /// two decimals in the current culture. For example, 1536 gives "1.5 KB"; values under
        /// 1024, including negatives, stay in B.
        /// </summary>
        static String FormatBytes(long bytes)
        {
            string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
            int i;
            double dblSByte = bytes;
            for (i = 0; i < Suffix.Length - 1 && bytes >= 1024; i++, bytes /= 1024)
            {
                dblSByte = bytes / 1024.0;
            }
            return String.Format("{0:0.##} {1}", dblSByte, Suffix[i]);
        }
    }
}
