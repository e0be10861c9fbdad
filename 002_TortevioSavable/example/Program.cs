/*
 * Shows the savable library on a one-screen tree. Screen holds settings and values, each created
 * with Screen as its parent, and Callback resolves the root and type names for the library. Main
 * fills in settings of several types, including a nested settings object, and adds two Text
 * values. It round-trips the settings through XmlSerializer and Newtonsoft.Json, and the values
 * also through System.Text.Json, printing what was written and what came back. It ends with a deep
 * clone and with an object link to one setting that is resolved back to that setting.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Tortevio.Savable;
using Tortevio.Savable.Values;

namespace Tortevio.Savable.Example
{
    /// <summary>
    /// Callback.GetRootObject matches on the type string Screen together with the screen's ID.
    /// </summary>
    [Savable("Screen")]
    public class Screen : Savable<Screen>, ISavableSettings
    {
        [SavableID]
        public long ID { get; set; }

        public SavableSettings Settings { get; set; }

        public SavableValues Values { get; set; }

        public Screen()
        {
            // Both children get this screen as their parent, so they can reach it as their root.
            Settings = new SavableSettings { Parent = this };
            Values   = new SavableValues { Parent = this };
        }

        /// <summary>
        /// The clone takes the given parent and copies the ID. Settings and values are cloned with
        /// the new screen as their parent rather than the original.
        /// </summary>
        public override Screen Clone(ISavable parent)
        {
            var clone = new Screen { Parent = parent, ID = ID };
            clone.Settings = Settings.Clone(clone);
            clone.Values   = Values.Clone(clone);
            return clone;
        }
    }

    /// <summary>
    /// Finds the one screen by its short name and ID, and types by full name in the loaded assemblies.
    /// </summary>
    public class Callback : ISavableCallback
    {
        public Screen Root;

        public (Type typ, ISavable savable) GetRootObject(string typeString, string typeID)
        {
            // Only the one root with a matching ID is known. Any other type string or ID gives
            // (null, null).
            if (typeString == "Screen" && typeID == Root.ID.ToString())
                return (typeof(Screen), Root);
            return (null, null);
        }

        public Type GetTypeFromString(string typeString)
        {
            // Asks each loaded assembly in turn and takes the first match. The result is null when
            // no assembly defines that full name.
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeString)).FirstOrDefault(t => t != null);
        }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var screen = new Screen { ID = 1 };
            // The callback is a global setting, so it is set before any settings, values or links
            // are used.
            SavableOptions.SavableCallback = new Callback { Root = screen };

            // A settings object with no parent, stored below as the data of the Layout setting to
            // show nesting.
            var layout = new SavableSettings();
            layout["Columns"] = 3;
            // SetSetting returns the screen, so the calls chain.
            screen.SetSetting("Title", "Lobby")
                  .SetSetting("Volume", 7)
                  .SetSetting("Zoom", 1.25m)
                  .SetSetting("Muted", false)
                  .SetSetting("Installed", new DateTime(2024, 3, 5, 10, 20, 30))
                  .SetSetting("Layout", layout);
            screen.Values.Add(new Text { ID = 1, Name = "Welcome", Value = "Hello" });
            screen.Values.Add(new Text { ID = 2, Name = "Footer", Value = "Bye" });

            var settingsXml = Write(new XmlSerializer(typeof(SavableSettings)), screen.Settings);
            Console.WriteLine("Settings as XML:\n" + settingsXml + "\n");
            // Reads the settings back through the same serializer type. Print shows each value's
            // runtime type, so a lost type is visible.
            var settings = (SavableSettings)new XmlSerializer(typeof(SavableSettings)).Deserialize(new StringReader(settingsXml));
            Print("Settings read from XML", settings);

            var settingsJson = JsonConvert.SerializeObject(screen.Settings);
            Console.WriteLine("Settings as JSON:\n" + settingsJson + "\n");
            Print("Settings read from JSON", JsonConvert.DeserializeObject<SavableSettings>(settingsJson));

            var valuesXml = Write(new XmlSerializer(typeof(SavableValues)), screen.Values);
            Console.WriteLine("Values as XML:\n" + valuesXml + "\n");
            Print("Values read from XML", (SavableValues)new XmlSerializer(typeof(SavableValues)).Deserialize(new StringReader(valuesXml)));

            var valuesJson = JsonConvert.SerializeObject(screen.Values);
            Console.WriteLine("Values as JSON (Newtonsoft.Json):\n" + valuesJson + "\n");
            Print("Values read with Newtonsoft.Json", JsonConvert.DeserializeObject<SavableValues>(valuesJson));
            // The same values are also written and read with System.Text.Json.
            valuesJson = System.Text.Json.JsonSerializer.Serialize(screen.Values);
            Console.WriteLine("Values as JSON (System.Text.Json):\n" + valuesJson + "\n");
            Print("Values read with System.Text.Json", System.Text.Json.JsonSerializer.Deserialize<SavableValues>(valuesJson));

            // A null parent makes the clone a root of its own.
            var clone = screen.Clone(null);
            Console.WriteLine($"Clone: screen {clone.ID}, {clone.Settings.Count} settings, zoom {clone.GetSetting<decimal>("Zoom", 0m)}, welcome '{clone.Values.Get<Text>("Welcome").Value}'\n");

            // Builds a link to the Volume setting. FromObjectLink walks the link back from the
            // root that Callback supplies.
            var link = screen.Settings.First(s => s.ID == "Volume").ToObjectLink();
            var resolved = SavableSetting.FromObjectLink(link);
            Console.WriteLine($"Object link {link} resolves to setting {resolved.ID} = {resolved.Data}");
        }

        static string Write(XmlSerializer serializer, object value)
        {
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return writer.ToString();
        }

        static void Print(string title, SavableSettings settings)
        {
            Console.WriteLine(title + ":");
            foreach (var setting in settings)
                Console.WriteLine($"  {setting.ID} = {(setting.Data is SavableSettings nested ? "{ " + string.Join(", ", nested.Select(n => n.ID + " = " + n.Data)) + " }" : setting.Data)} ({setting.Data?.GetType().Name})");
            Console.WriteLine();
        }

        static void Print(string title, SavableValues values)
        {
            Console.WriteLine(title + ":");
            foreach (var value in values)
                Console.WriteLine($"  {value.ID} {value.Name} = {value.Get<Text>().Value} ({value.GetType().Name})");
            Console.WriteLine();
        }
    }
}
