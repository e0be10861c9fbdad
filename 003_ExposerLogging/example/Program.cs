/*
 * Console demo that builds one record of each of five log kinds and writes the mixed list as JSON,
 * first with Newtonsoft.Json and then with System.Text.Json. Each JSON string is printed and read
 * back into a List<LogBase>, to show the concrete record types survive. Print then shows each
 * record's type name, icon, colour, title and text in padded columns.
 */
using System;
using System.Collections.Generic;
using Exposer.Logging.Models;
using Newtonsoft.Json;

namespace Exposer.Logging.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            DateTime now = DateTime.Now;
            // The list is typed as LogBase, so each serializer must store and restore the concrete
            // kind of every entry. Sizes use shifts: 4L << 30 is 4 GiB total and 600L << 20 is 600
            // MiB free.
            List<LogBase> logs = new List<LogBase>
            {
                new LogInfo { Date = now, App = ExposerAppTypes.Server, Info = "Service started" },
                new LogApp { Date = now, App = ExposerAppTypes.Android_TV_Player, Version = "2.1", Model = "Shield", OSVersion = "Android 11", Status = ExposerAppStatus.Start },
                new LogNetwork { Date = now, App = ExposerAppTypes.Android_TV_Player, NetworkType = ExposerNetworkType.Wifi, NetworkName = "Lobby", MAC = "00:11:22:33:44:55", Strength = -55, MeasurementType = MeasurementTypes.dBm, Frequency = 5.18m, Connected = true },
                new LogMemory { Date = now, App = ExposerAppTypes.Android_TV_Player, TotalMemory = 4L << 30, FreeMemory = 600L << 20 },
                new LogTemperature { Date = now, App = ExposerAppTypes.RaspberryPI_Player, Temperature = 47.5m }
            };

            string newtonsoftJson = JsonConvert.SerializeObject(logs);
            Console.WriteLine("Newtonsoft.Json: " + newtonsoftJson);
            Print(JsonConvert.DeserializeObject<List<LogBase>>(newtonsoftJson));

            string systemTextJson = System.Text.Json.JsonSerializer.Serialize(logs);
            Console.WriteLine("System.Text.Json: " + systemTextJson);
            Print(System.Text.Json.JsonSerializer.Deserialize<List<LogBase>>(systemTextJson));
        }

        static void Print(List<LogBase> logs)
        {
            foreach (LogBase log in logs)
                Console.WriteLine($"  {log.GetType().Name,-15} {log.GetIcon(),-12} {log.GetColor(),-8} {log.GetTitle()} | {log.GetText()}");
            Console.WriteLine();
        }
    }
}
