/*
 * Defines the abstract base for typed values that convert to and from a SavableValueSerialized
 * record of ID, Name, Type, Value and nested Children. It also defines two JSON converters, one
 * for Newtonsoft.Json and one for System.Text.Json, that write that record in the same object
 * shape. Writing serializes the value, shortens the type name when it lies in the default
 * namespace, and emits Value and Children only when they are non-empty. Reading rebuilds the
 * record, restores the full type name and resolves it through SavableOptions.SavableCallback or
 * Type.GetType, and Create builds that type by passing the record to its constructor. Clone and
 * Get<T> use the same record, so each subclass needs a public constructor that takes a
 * SavableValueSerialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tortevio.Savable
{
    [Newtonsoft.Json.JsonConverter(typeof(SavableValue2NewtonsoftJsonConverter))]
    [System.Text.Json.Serialization.JsonConverter(typeof(SavableValue2SystemTextJsonConverter))]
    public abstract class SavableValue : Savable<SavableValue>
    {
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public long ID { get; set; } = -1;

        /// <summary>
        /// Ends with a dot: GetTypeString compares it with a namespace plus a dot, and the readers
        /// prepend it to type names that have no dot.
        /// </summary>
        public const string DefaultFieldNamespace = "Tortevio.Savable.Values.";

        public abstract SavableValueSerialized Serialize();

        /// <summary>
        /// Types right in the default namespace get their short name; the readers add the prefix
        /// back for any name without a dot.
        /// </summary>
        internal static string GetTypeString(Type type)
        {
            // A type named Text in Tortevio.Savable.Values gives "Text". A type in
            // Tortevio.Savable.Values.Extra keeps its full name, because the namespace must match
            // exactly.
            return type.Namespace + "." == DefaultFieldNamespace ? type.ToString().Substring(DefaultFieldNamespace.Length) : type.ToString();
        }

        public static SavableValue Create(SavableValueSerialized value)
        {
            // The check runs only when Type is set; a Type that does not derive from SavableValue
            // is refused before any instance is built.
            if (value.Type != null && !typeof(SavableValue).IsAssignableFrom(value.Type))
                throw new InvalidCastException("Type '" + value.Type + "' is not a " + nameof(SavableValue) + ".");
            // The subclass constructor that takes the record does the actual parsing of Value and
            // Children.
            return (SavableValue)Activator.CreateInstance(value.Type, value);
        }

        public T Get<T>() where T : SavableValue 
        {
            // Returns this same instance, not a copy, when it already is a T. Otherwise a new T is
            // built from this value's serialized record, so the result is whatever T's constructor
            // makes of that record.
            if (this is T) return (T)this;
            var value = Serialize();
            return (T)Activator.CreateInstance(typeof(T), value);
        }

        public override SavableValue Clone(ISavable parent)
        {
            // Only what Serialize captures is carried into the clone, and the clone's type is
            // serialized.Type rather than GetType().
            var serialized = Serialize();
            var clone = (SavableValue)Activator.CreateInstance(serialized.Type, serialized);
            clone.Parent = parent;
            return clone;
        }
    }

    public class SavableValue2NewtonsoftJsonConverter : Newtonsoft.Json.JsonConverter
    {
        /// <summary>
        /// Accepts either a SavableValue or an already serialized record. Children are records,
        /// which is why the recursive call goes through the second branch.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            SavableValueSerialized savableValue = null;
            if (value is SavableValue)
            {
                savableValue = ((SavableValue)value).Serialize();
            }
            if (value is SavableValueSerialized)
            {
                savableValue = (SavableValueSerialized)value;
            }

            writer.WriteStartObject();
            writer.WritePropertyName("ID");
            writer.WriteValue(savableValue.ID);
            writer.WritePropertyName("Name");
            writer.WriteValue(savableValue.Name);
            writer.WritePropertyName("Type");
            writer.WriteValue(SavableValue.GetTypeString(savableValue.Type));
            // A null or empty Value is left out, so a reader later gets null rather than an empty
            // string.
            if (!string.IsNullOrEmpty(savableValue.Value))
            {
                writer.WritePropertyName("Value");
                writer.WriteValue(savableValue.Value);
            }
            if (savableValue.Children != null && savableValue.Children.Count > 0)
            {
                writer.WritePropertyName("Children");
                writer.WriteStartArray();
                foreach (var child in savableValue.Children)
                    WriteJson(writer, child, serializer);
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            // A JSON null returns null without calling Create.
            if (reader.TokenType == JsonToken.Null) return null;
            var savableValueSerialized = ReadJson(reader);
            var savableValue = SavableValue.Create(savableValueSerialized);
            return savableValue;
        }

        /// <summary>
        /// Reads one object, starting just before its first property name. Property-name tokens
        /// carry a non-null Value, and the loop ends at the object's EndObject token, whose Value
        /// is null. Each case reads one more token to reach the property's value.
        /// </summary>
        SavableValueSerialized ReadJson(JsonReader reader)
        {
            SavableValueSerialized result = new SavableValueSerialized();
            while (reader.Read() && reader.Value != null)
            {
                var value = reader.Value;
                switch (value as string)
                {
                    case "ID":
                        reader.Read();
                        // The number token is turned into text and parsed, so an ID written as a
                        // JSON string also reads.
                        result.ID = long.Parse(reader.Value.ToString());
                        break;
                    case "Name":
                        reader.Read();
                        result.Name = reader.Value?.ToString();
                        break;
                    case "Type":
                        reader.Read();
                        var typestr = reader.Value.ToString();
                        // A name without a dot is treated as a short name in the default
                        // namespace, for example "Text" becomes "Tortevio.Savable.Values.Text".
                        if (!typestr.Contains(".")) typestr = SavableValue.DefaultFieldNamespace + typestr;
                        // When the callback is set, it alone maps names to types. Otherwise
                        // Type.GetType is used, which returns null for a name it cannot find.
                        if (SavableOptions.SavableCallback != null)
                        {
                            result.Type = SavableOptions.SavableCallback.GetTypeFromString(typestr);
                        }
                        else
                        {
                            result.Type = Type.GetType(typestr);
                        }
                        break;
                    case "Value":
                        reader.Read();
                        result.Value = reader.Value.ToString();
                        break;
                    case "Children":
                        reader.Read();
                        // After StartArray, each Read lands on a child's StartObject; the
                        // recursive call reads that child up to its EndObject, and the loop stops
                        // at EndArray.
                        if (reader.TokenType == JsonToken.StartArray)
                        {
                            while (reader.Read())
                            {
                                if (reader.TokenType == JsonToken.EndArray) break;
                                var child = ReadJson(reader);
                                // Children stays null when the array is empty.
                                if (result.Children == null) result.Children = new List<SavableValueSerialized>();
                                result.Children.Add(child);
                            }
                        }
                        break;
                }
            }
            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return true;
        }
    }

    public class SavableValue2SystemTextJsonConverter : System.Text.Json.Serialization.JsonConverter<SavableValue>
    {
        public override SavableValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var savableValueSerialized = Read(ref reader, options);
            var savableValue = SavableValue.Create(savableValueSerialized);
            return savableValue;
        }

        /// <summary>
        /// When System.Text.Json calls it, the reader starts on StartObject; the method returns
        /// with the reader on the matching EndObject, which is where a converter has to leave it.
        /// </summary>
        public SavableValueSerialized Read(ref Utf8JsonReader reader, JsonSerializerOptions options)
        {
            SavableValueSerialized result = new SavableValueSerialized();
            while (reader.Read() && reader.TokenType != JsonTokenType.EndObject)
            {
                // Each loop pass starts on a property name, and each case reads one more token to
                // get the value.
                switch (reader.GetString())
                {
                    case "ID":
                        reader.Read();
                        result.ID = reader.GetInt64();
                        break;
                    case "Name":
                        reader.Read();
                        result.Name = reader.GetString();
                        break;
                    case "Type":
                        reader.Read();
                        var typestr = reader.GetString();
                        if (!typestr.Contains(".")) typestr = SavableValue.DefaultFieldNamespace + typestr;
                        if (SavableOptions.SavableCallback != null)
                        {
                            result.Type = SavableOptions.SavableCallback.GetTypeFromString(typestr);
                        }
                        else
                        {
                            result.Type = Type.GetType(typestr);
                        }
                        break;
                    case "Value":
                        reader.Read();
                        result.Value = reader.GetString();
                        break;
                    case "Children":
                        reader.Read();
                        // Unlike the Newtonsoft reader, a Children property always creates the
                        // list, so an empty array gives an empty list rather than null.
                        result.Children = new List<SavableValueSerialized>();
                        if (reader.TokenType == JsonTokenType.StartArray)
                        {
                            while (reader.Read())
                            {
                                if (reader.TokenType == JsonTokenType.EndArray) break;
                                // The recursive Read starts on the child's StartObject and returns
                                // on its EndObject, so the next Read reaches the next child or
                                // EndArray.
                                result.Children.Add(Read(ref reader, options));
                            }
                        }
                        break;
                }
            }
            return result;
        }

        public override void Write(Utf8JsonWriter writer, SavableValue value, JsonSerializerOptions options)
        {
            // Values are always written through their serialized record, so both converters
            // produce the same object shape for the same value.
            var savableValue = value.Serialize();
            Write(writer, savableValue, options);
        }

        private void Write(Utf8JsonWriter writer, SavableValueSerialized serializedValue, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("ID");
            writer.WriteNumberValue(serializedValue.ID);
            writer.WritePropertyName("Name");
            writer.WriteStringValue(serializedValue.Name);
            writer.WritePropertyName("Type");
            writer.WriteStringValue(SavableValue.GetTypeString(serializedValue.Type));
            if (!string.IsNullOrEmpty(serializedValue.Value))
            {
                writer.WritePropertyName("Value");
                writer.WriteStringValue(serializedValue.Value);
            }
            if (serializedValue.Children != null && serializedValue.Children.Count > 0)
            {
                writer.WritePropertyName("Children");
                writer.WriteStartArray();
                foreach (var child in serializedValue.Children)
                    Write(writer, child, options);
                writer.WriteEndArray();
            }
            writer.WriteEndObject();
        }
    }
}
