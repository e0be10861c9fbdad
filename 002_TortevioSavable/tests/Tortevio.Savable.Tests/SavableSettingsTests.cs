/*
 * Tests SavableSettings as an ordered list of keyed entries. It covers the indexer, the two Add
 * overloads, Remove and RemoveAllExcept, GetOrCreate, the setting extension methods on a root
 * object, and XML and JSON round trips. Sample builds one setting of each kind, including null, a
 * nested settings object and a plain class, so the round trips can compare keys, values and exact
 * runtime types. The legacy test reads an older XML layout with upgrading switched on. It checks
 * renamed keys, a reset value and the collected warnings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Xunit;

namespace Tortevio.Savable.Tests
{
    public class SavableSettingsTests
    {
        static readonly DateTime When = new DateTime(2024, 3, 5, 10, 20, 30, 678);

        public SavableSettingsTests()
        {
            // Each test instance sets the global callback again.
            SavableOptions.SavableCallback = new TestCallback();
        }

        static SavableSettings Sample()
        {
            var nested = new SavableSettings();
            nested["columns"] = 3;
            var settings = new SavableSettings();
            settings["s"] = "text";
            settings["i"] = 7;
            // Unsigned and long numbers are separate entries. object.Equals compares types, so 7u
            // never equals 7 and each numeric type must survive.
            settings["u"] = 7u;
            settings["l"] = 8L;
            settings["ul"] = 9UL;
            settings["d"] = 0.5;
            settings["b"] = true;
            settings["m"] = 1.25m;
            settings["date"] = When;
            // XML is expected to return this as 0 while JSON keeps 6.
            settings["DetailsViewModuleStyle"] = 6;
            // XML drops null data entirely; JSON keeps both the key and the null.
            settings["null"] = null;
            settings["nested"] = nested;
            settings["plain"] = new Plain { Name = "p" };
            return settings;
        }

        static SavableSettings ReadXml(string xml) => (SavableSettings)new XmlSerializer(typeof(SavableSettings)).Deserialize(new StringReader(xml));

        static void AssertComplexValues(SavableSettings settings)
        {
            // Reference-type values are compared by content, since a round trip makes new objects.
            Assert.Equal(3, ((SavableSettings)settings["nested"])["columns"]);
            Assert.Equal("p", ((Plain)settings["plain"]).Name);
        }

        [Fact]
        public void IndexerReplacesWhileTheStringAddAppends()
        {
            var settings = new SavableSettings();
            settings["a"] = 1;
            settings["b"] = "x";
            // Setting a again after b moves it to the end, so the keys read b, a.
            settings["a"] = 2;
            Assert.Equal(new[] { "b", "a" }, settings.Keys);
            Assert.Equal(new object[] { "x", 2 }, settings.Values.Cast<object>());
            // A missing key reads as null instead of throwing.
            Assert.Null(settings["missing"]);

            settings.Add("c", (object)true);
            // The object overload of Add replaces like the indexer, so true and then false leave a
            // single c. The string overload below appends a second c.
            settings.Add("c", (object)false);
            settings.Add("c", "duplicate");
            Assert.Equal(new[] { "b", "a", "c", "c" }, settings.Keys);
            Assert.True(settings.Contains("c"));
            // Contains matches keys case-sensitively.
            Assert.False(settings.Contains("C"));

            settings.Remove("c");
            // After Remove, the c that remains reads as duplicate.
            Assert.Equal("duplicate", settings["c"]);

            // Only entries with the given key stay, and the survivor still has this collection as
            // its parent. A key that is absent empties the collection.
            settings.RemoveAllExcept("a");
            Assert.Equal(2, Assert.Single(settings).Data);
            Assert.Same(settings, settings[0].Parent);
            settings.RemoveAllExcept("missing");
            Assert.Empty(settings);
        }

        [Fact]
        public void GetOrCreateStoresOnlyWhenAsked()
        {
            var settings = new SavableSettings();

            settings.GetOrCreate<SavableSettings>("nested");
            settings.GetOrCreate("n", 1, false, v => v + 1);
            // Without the store flag, GetOrCreate hands back a value but adds nothing.
            Assert.Empty(settings);

            var stored = settings.GetOrCreate<SavableSettings>("nested", true);
            // Once stored, later calls return that same object.
            Assert.Same(stored, settings.GetOrCreate<SavableSettings>("nested"));
            settings.GetOrCreate("n", 1, true, v => v + 1);
            settings.GetOrCreate("n", 1, true, v => v + 1);
            // The updater runs on every stored call, including the one that creates the entry: 1
            // becomes 2, then 3.
            Assert.Equal(3, settings["n"]);
        }

        [Fact]
        public void ExtensionsSetGetCreateAndRemoveSettings()
        {
            var root = new Root();
            // On a fresh root, reading gives the default and removing does nothing.
            Assert.Equal("none", root.GetSetting("title", "none"));
            root.RemoveSetting("title");

            root.SetSetting("title", "Lobby").SetSetting("volume", 7);

            Assert.Equal("Lobby", root.GetSetting("title", "none"));
            Assert.Equal(7, root.GetSetting("volume", 0));
            // A stored value of another type yields the default: title holds a string, so asking
            // for an int gives 0.
            Assert.Equal(0, root.GetSetting("title", 0));
            // The default can come from a factory.
            Assert.Equal(5, root.GetSetting<int>("missing", () => 5));
            Assert.Equal(7, root.GetOrCreateSetting("volume", 9));
            // An existing value comes back untouched; a missing one is stored with the default and
            // appended in order.
            Assert.Equal(9, root.GetOrCreateSetting("created", 9));
            Assert.Equal("x", root.GetOrCreateSetting("name", "x"));
            Assert.Equal(new object[] { "Lobby", 7, 9, "x" }, root.Settings.Values.Cast<object>());
            root.RemoveSetting("volume");
            // Removing a setting leaves the others in their order.
            Assert.Equal(new[] { "title", "created", "name" }, root.Settings.Keys);
        }

        [Fact]
        public void XmlKeepsEveryKindOfSetting()
        {
            var writer = new StringWriter();
            // Written under a culture with another separator and calendar, read under the invariant one.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("fa-IR");
            try
            {
                new XmlSerializer(typeof(SavableSettings)).Serialize(writer, Sample());
            }
            finally
            {
                // Restored in finally, even if serialization throws, so reading and later tests
                // use the original culture.
                CultureInfo.CurrentCulture = culture;
            }

            SavableSettings back = ReadXml(writer.ToString());

            // Dates come back to the second, and null data not at all.
            Assert.Equal(new[] { "s", "i", "u", "l", "ul", "d", "b", "m", "date", "DetailsViewModuleStyle", "nested", "plain" }, back.Keys);
            // DetailsViewModuleStyle was written as 6 and reads back as 0.
            Assert.Equal(new object[] { "text", 7, 7u, 8L, 9UL, 0.5, true, 1.25m, new DateTime(2024, 3, 5, 10, 20, 30), 0 }, back.Values.Cast<object>().Take(10));
            AssertComplexValues(back);
            // GetOrCreate finds the stored decimal and returns it as it is.
            Assert.Equal(1.25m, back.GetOrCreate<decimal>("m"));
            var unserializable = new SavableSettings();
            unserializable["map"] = new Dictionary<string, int>();
            // XmlSerializer reports the dictionary it cannot write by throwing
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => new XmlSerializer(typeof(SavableSettings)).Serialize(new StringWriter(), unserializable));
            var holder = new Root { Settings = back };
            Assert.Equal(1.25m, holder.GetSetting("m", 0m));
            // The extension methods return the same decimal through a root that holds the settings
            // read back.
            Assert.Equal(1.25m, holder.GetOrCreateSetting("m", 0m));
        }

        [Fact]
        public void XmlReadsTheLegacyLayoutWithItsRenames()
        {
            // The legacy layout: each i element has k, t and v children, where t holds the type's
            // full name.
            const string xml = "<SavableSettings>"
                + "<i><k>Title</k><t>System.String</t><v>Lobby</v></i>"
                + "<i><k>DetailsViewModuleStyle</k><t>System.Int32</t><v>9</v></i>"
                + "<i><k>Ratio</k><t>System.Double</t><v>0.5</v></i>"
                + "<i><k>Plain</k><t>Tortevio.Savable.Tests.Plain</t><v><Plain><Name>p</Name></Plain></v></i>"
                + "<i><k>Declared</k><t>Tortevio.Savable.Tests.Plain</t><v><Plain xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><Name>q</Name></Plain></v></i>"
                + "<i><k>FlashInfo</k><t>Tortevio.Flash.FlashInfo</t><v><FlashInfo><FormElements>a</FormElements></FlashInfo></v></i>"
                + "<i><k>Gone</k><t>Other.Missing</t><v><Missing /></v></i>"
                + "</SavableSettings>";
            SavableSettings.ClearUpgradeWarnings();
            // Warnings and the upgrading flag are static, so warnings are cleared first and the
            // flag is reset in finally.
            SavableSettings.isUpgrading = true;
            SavableSettings settings;
            try
            {
                settings = ReadXml(xml);
            }
            finally
            {
                SavableSettings.isUpgrading = false;
            }

            // FlashInfo is renamed to Flash, and the entry with an unknown type keeps its key.
            Assert.Equal(new[] { "Title", "DetailsViewModuleStyle", "Ratio", "Plain", "Declared", "Flash", "Gone" }, settings.Keys);
            // DetailsViewModuleStyle 9 reads back as 0 here too.
            Assert.Equal(new object[] { "Lobby", 0, 0.5 }, settings.Values.Cast<object>().Take(3));
            // Plain objects are read whether or not they carry the xsi namespace declaration.
            Assert.Equal(("p", "q"), (((Plain)settings["Plain"]).Name, ((Plain)settings["Declared"]).Name));
            // The Flash entry becomes an XML string in which FormElements is renamed FlashVars.
            Assert.Equal("<FlashInfo><FlashVars>a</FlashVars></FlashInfo>", settings["Flash"]);
            // The entry whose type could not be found holds null.
            Assert.Null(settings["Gone"]);
            // Only the missing type produces a warning.
            Assert.Equal(new object[] { "XMLHashtable.ReadXml: Unable to find type 'Other.Missing'." }, SavableSettings.GetUpgradeWarnings().Cast<object>());
            // The attribute form, with k and t as attributes and the value as content, is also
            // read. An entry without t reads as a string.
            Assert.Equal(new object[] { true, "x" }, ReadXml("<SavableSettings><i k=\"Muted\" t=\"System.Boolean\"><boolean>true</boolean></i><i k=\"After\">x</i></SavableSettings>").Values.Cast<object>());
        }

        [Fact]
        public void JsonKeepsEverySettingWithItsType()
        {
            SavableSettings settings = Sample();

            SavableSettings back = JsonConvert.DeserializeObject<SavableSettings>(JsonConvert.SerializeObject(settings));

            Assert.Equal(settings.Keys, back.Keys);
            // The first eleven values run up to and including null. JSON keeps the date's
            // milliseconds, the 6 and the null.
            Assert.Equal(settings.Values.Cast<object>().Take(11), back.Values.Cast<object>().Take(11));
            AssertComplexValues(back);
        }
    }
}
