/*
 * Tests that SavableValues finds entries by name or ID, converts one value type into another
 * through SavableValueSerialized, and comes back whole from XmlSerializer, Newtonsoft.Json and
 * System.Text.Json with nested children kept. Each test builds the same four-entry sample and
 * flattens the result to one string through Describe. One string comparison then covers ID, name,
 * concrete type, value and the child tree at once. The constructor puts a TestCallback in
 * SavableOptions.SavableCallback before every test, and the last test clears it to show the short
 * type name Text still resolves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using Tortevio.Savable.Values;
using Tortevio.Savable.Values.Extra;
using Xunit;

namespace Tortevio.Savable.Tests
{
    public class SavableValuesTests
    {
        public SavableValuesTests()
        {
            SavableOptions.SavableCallback = new TestCallback();
        }

        /// <summary>
        /// Builds four entries: a Node with a two-level child chain (2, then 3), two Text values of
        /// which ID 5 has no name, and a Note from the Extra sub-namespace. Round trips therefore
        /// cover nesting, a null name and a type outside the built-in values namespace.
        /// </summary>
        static SavableValues Sample()
        {
            var child = new Node { ID = 2, Name = "child", Value = "C", Children = { new Node { ID = 3, Name = "leaf", Value = "L" } } };
            var values = new SavableValues();
            values.Add(new Node { ID = 1, Name = "top", Value = "T", Children = { child } });
            values.Add(new Text { ID = 4, Name = "text", Value = "plain" });
            values.Add(new Text { ID = 5, Value = "nameless" });
            values.Add(new Note { ID = 6, Name = "note", Value = "n" });
            return values;
        }

        /// <summary>
        /// Renders one serialized value as 'ID Name Type=Value' and appends bracketed child
        /// descriptions recursively. A null name leaves two spaces, as in '5  Text=nameless', and
        /// null or empty Children add nothing.
        /// </summary>
        static string Describe(SavableValueSerialized value) => $"{value.ID} {value.Name} {value.Type.Name}={value.Value}"
            + (value.Children?.Count > 0 ? " [" + string.Join(", ", value.Children.Select(Describe)) + "]" : "");

        /// <summary>
        /// Calls Serialize on each entry before describing it, so comparisons run on the serialized
        /// form rather than on the runtime objects, and joins the parts with '; '.
        /// </summary>
        static string Describe(SavableValues values) => string.Join("; ", values.Select(v => Describe(v.Serialize())));

        /// <summary>
        /// Reads a SavableValues list straight from an XML string with XmlSerializer, bypassing any
        /// group wrapper.
        /// </summary>
        static SavableValues ReadXml(string xml) => (SavableValues)new XmlSerializer(typeof(SavableValues)).Deserialize(new StringReader(xml));

        [Fact]
        public void GetFindsByNameOrIDAndConvertsThroughTheSerializedForm()
        {
            SavableValues values = Sample();

            // Asking for the entry's own type returns the stored instance itself, whether it is
            // found by name, by ID or through the entry's own Get.
            Assert.Same(values[1], values.Get<Text>("text"));
            Assert.Same(values[1], values.Get<Text>(4));
            Assert.Same(values[1], values[1].Get<Text>());
            Assert.Null(values.Get<Text>("missing"));
            Assert.Null(values.Get<Text>(99));
            // Asking for another type builds a new Node from the Text's serialized form. ID and
            // Name carry over, and Node's constructor upper-cases Value, so 'plain' reads as
            // 'PLAIN'.
            Assert.Equal((4L, "text", "PLAIN"), (values.Get<Node>("text").ID, values.Get<Node>(4).Name, values[1].Get<Node>().Value));

            var created = SavableValue.Create(new SavableValueSerialized { Type = typeof(Text), ID = 5, Name = "n", Value = "v" });
            Assert.Equal((5L, "n", "v"), (created.ID, created.Name, Assert.IsType<Text>(created).Value));
            // A serialized Type that is not a SavableValue makes Create throw InvalidCastException
            // instead of returning null.
            Assert.Throws<InvalidCastException>(() => SavableValue.Create(new SavableValueSerialized { Type = typeof(string) }));
        }

        [Theory]
        [InlineData("xml")]
        [InlineData("newtonsoft")]
        [InlineData("system.text.json")]
        public void ValuesComeBackWithNestedChildren(string form)
        {
            SavableValues values = Sample();
            var writer = new StringWriter();

            SavableValues back;
            switch (form)
            {
                case "xml":
                    // A second group after the first shows the reader leaves each Values element whole.
                    var groups = new SavableValueGroups { new SavableValueGroup { ID = 10, Values = new SavableValues { new Text { ID = 9 } } }, new SavableValueGroup { ID = 11, Values = values } };
                    new XmlSerializer(typeof(SavableValueGroups)).Serialize(writer, groups);
                    // Index 1 picks the second group, whose Values is the sample; the first group
                    // holds only a Text with ID 9.
                    back = ((SavableValueGroups)new XmlSerializer(typeof(SavableValueGroups)).Deserialize(new StringReader(writer.ToString())))[1].Values;
                    break;
                case "newtonsoft":
                    back = JsonConvert.DeserializeObject<SavableValues>(JsonConvert.SerializeObject(values));
                    // A JSON null reads as no value and leaves the next element to be read.
                    var withNull = JsonConvert.DeserializeObject<List<SavableValue>>("[null,{\"ID\":7,\"Type\":\"Text\"}]");
                    Assert.Equal((null, 7L), (withNull[0], withNull[1].ID));
                    break;
                default:
                    back = System.Text.Json.JsonSerializer.Deserialize<SavableValues>(System.Text.Json.JsonSerializer.Serialize(values));
                    break;
            }

            // All three formats must give the same description, including the Note type, the empty
            // name of ID 5 and the original lower-case values, since each entry is read back as
            // its own type.
            Assert.Equal("1 top Node=T [2 child Node=C [3 leaf Node=L]]; 4 text Text=plain; 5  Text=nameless; 6 note Note=n", Describe(back));
        }

        [Fact]
        public void TextIsFoundByItsShortNameWithoutACallback()
        {
            // With no callback, type lookup cannot go through TestCallback.GetTypeFromString. The
            // constructor installs a fresh callback for the next test.
            SavableOptions.SavableCallback = null;

            SavableValues xml = ReadXml("<SavableValues><SavableValue ID=\"1\" Name=\"a\" Type=\"Text\" Value=\"v\" /></SavableValues>");
            // XML gives ID as an attribute, while the JSON gives it as a quoted string that still
            // reads back as the number 2.
            SavableValues json = JsonConvert.DeserializeObject<SavableValues>("[{\"ID\":\"2\",\"Name\":\"b\",\"Type\":\"Text\",\"Value\":\"w\"}]");

            Assert.Equal("1 a Text=v; 2 b Text=w", Describe(xml) + "; " + Describe(json));
            // System.Text.Json writes the type back as the short name Text, not as a full type
            // name.
            Assert.Contains("\"Type\":\"Text\"", System.Text.Json.JsonSerializer.Serialize(xml));
        }
    }
}
