/*
 * Holds a collection of named, numbered values and converts it to and from XML. On write, each
 * value becomes a SavableValueSerialized tree that is emitted as nested SavableValue and Children
 * elements. On read, those elements are parsed back into that tree and passed to
 * SavableValue.Create. Lookups return the stored value, or rebuild it as another value type from
 * its serialized form. Cloning copies each value into a new collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Tortevio.Savable
{
    public class SavableValues : SavableCollection<SavableValue, SavableValues>, IXmlSerializable
    {

        /// <summary>
        /// Returns the first value with this name, or null if none matches. If the stored value is
        /// not a T, a new T is built from its serialized form, which needs T to have a public
        /// constructor taking a SavableValueSerialized. That T is a new object, separate from the
        /// stored one.
        /// </summary>
        public T Get<T>(string name) where T : SavableValue
        {
            var savableValue = this.FirstOrDefault(d => d.Name == name);
            if (savableValue == null)
                return default(T);
            else if (savableValue is T)
                return (T)savableValue;
            else
            {
                var serialized = savableValue.Serialize();
                return (T)Activator.CreateInstance(typeof(T), serialized);
            }
        }

        /// <summary>
        /// Same lookup and conversion as the name overload, matching on ID instead.
        /// </summary>
        public T Get<T>(long id) where T : SavableValue
        {
            var savableValue = this.FirstOrDefault(d => d.ID == id);
            if (savableValue == null)
                return default(T);
            else if (savableValue is T)
                return (T)savableValue;
            else
            {
                var serialized = savableValue.Serialize();
                return (T)Activator.CreateInstance(typeof(T), serialized);
            }
        }

        public override SavableValues Clone(ISavable parent)
        {
            var newValues = new SavableValues();
            // The new collection takes the caller's parent, and each cloned value is given the new
            // collection as its parent.
            newValues.Parent = parent;
            foreach (var savableValue in this)
                newValues.Add(savableValue.Clone(newValues));
            return newValues;
        }

        public XmlSchema GetSchema()
        {
            // No schema is supplied; reading and writing rely on ReadXml and WriteXml alone.
            return null;
        }

        public void ReadXml(XmlReader mainReader)
        {
            mainReader.MoveToContent();
            // Reading inside a subtree keeps parsing from running past this element's end.
            using (var subtree = mainReader.ReadSubtree())
            {
                subtree.MoveToContent();
                var serializeds = ReadSubSavableValueSerialize(subtree);
                foreach (var serialized in serializeds)
                    Add(SavableValue.Create(serialized));
            }
            // Moves the outer reader past this element so the surrounding serializer continues at
            // the next node.
            mainReader.Read();
        }

        /// <summary>
        /// Collects one entry per SavableValue start element and recurses into each Children
        /// element. The recursive results are attached to the value read just before that Children
        /// element. The walk stops at the first end element not named Children.
        /// </summary>
        private List<SavableValueSerialized> ReadSubSavableValueSerialize(XmlReader reader)
        {
            var values = new List<SavableValueSerialized>();
            SavableValueSerialized serialized = null;
            while (reader.Read())
            {
                if (reader.Name != "Children" && reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }

                // End elements carry no attributes, so only start tags are parsed here.
                if (reader.Name == "SavableValue" && reader.HasAttributes)
                {
                    serialized = ReadSavableValueNode(reader);
                    values.Add(serialized);
                }

                if (reader.Name == "Children" && reader.NodeType == XmlNodeType.Element)
                {
                    var subValues = ReadSubSavableValueSerialize(reader);
                    if (serialized.Children == null)
                        serialized.Children = new List<SavableValueSerialized>();
                    serialized.Children.AddRange(subValues);
                }
            }

            return values;
        }

        /// <summary>
        /// A type name without a dot is treated as short for the Tortevio.Savable.Values namespace,
        /// the reverse of the prefix stripped in WriteXml. A missing ID attribute makes long.Parse
        /// throw.
        /// </summary>
        private SavableValueSerialized ReadSavableValueNode(XmlReader reader)
        {
            var typeName = reader.GetAttribute("Type");
            if (!typeName.Contains("."))
                typeName = SavableValue.DefaultFieldNamespace + typeName;

            var serialized = new SavableValueSerialized();

            serialized.ID = long.Parse(reader.GetAttribute("ID"));
            serialized.Name = reader.GetAttribute("Name");
            // A registered callback decides how type names map to types. Without one, Type.GetType
            // resolves the name and yields null when it cannot.
            if (SavableOptions.SavableCallback != null)
            {
                serialized.Type = SavableOptions.SavableCallback.GetTypeFromString(typeName);
            }
            else 
            {
                serialized.Type = Type.GetType(typeName);
            }            
            // This attribute is absent when WriteXml skipped an empty value, so Value comes back
            // null rather than empty.
            serialized.Value = reader.GetAttribute("Value");
            return serialized;
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (var savableValue in this)
            {
                // Each top-level value is written as its whole serialized tree, nested values
                // included.
                var serialized = savableValue.Serialize();
                WriteXml(writer, serialized);
            }
        }

        private void WriteXml(XmlWriter writer, SavableValueSerialized serializedValue)
        {
            writer.WriteStartElement("SavableValue");
            writer.WriteAttributeString("ID", serializedValue.ID.ToString());
            writer.WriteAttributeString("Name", serializedValue.Name);
            // Writes built-in value types in short form, e.g. "Tortevio.Savable.Values.Text"
            // becomes "Text"; types in its sub-namespaces keep their full name.
            writer.WriteAttributeString("Type", SavableValue.GetTypeString(serializedValue.Type));

            // Null and empty values are both omitted, so both read back as null.
            if (!string.IsNullOrEmpty(serializedValue.Value))
            {
                writer.WriteAttributeString("Value", serializedValue.Value);
            }

            // The Children wrapper is written only for a non-empty list, so a leaf value has no
            // Children element.
            if (serializedValue.Children != null && serializedValue.Children.Count > 0)
            {
                writer.WriteStartElement("Children");
                foreach (var child in serializedValue.Children)
                {
                    WriteXml(writer, child);
                }
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Intermediate form that both XML directions pass through. After reading, Children stays null
    /// unless a Children element was found.
    /// </summary>
    public class SavableValueSerialized
    {
        [XmlElement]
        public Type Type { get; set; }
        [XmlAttribute]
        public long ID { get; set; }
        [XmlAttribute]
        public string Name { get; set; }
        [XmlAttribute]
        public string Value { get; set; }
        public List<SavableValueSerialized> Children { get; set; }
    }
}
