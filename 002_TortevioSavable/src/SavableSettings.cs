/*
 * Keeps a list of SavableSetting items, each with an ID key and a Data object, and reads and
 * writes that list as XML through IXmlSerializable. Each setting becomes an `i` element. Its `k`
 * attribute holds the key and its `t` attribute holds the runtime type name. Primitive values are
 * written as invariant-culture text, and other types are embedded as XML from XmlSerializer.
 * ReadXml accepts that attribute form and also a form with `k`, `t` and `v` child elements, and it
 * resolves non-primitive type names through SavableOptions.SavableCallback. Key lookups are linear
 * searches that take the first match. Two static parts are shared by all instances: a serializer
 * cache, and an upgrade-warning list that ReadXml fills while isUpgrading is set.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Tortevio.Savable
{
    [SavableAttribute("SSs")]
    public class SavableSettings : SavableCollection<SavableSetting, SavableSettings>, IXmlSerializable
    {
        /// <summary>
        /// One XmlSerializer per type, shared by every instance. ReadXml's attribute form fills it
        /// through GetSerializerFor, and _syncSerialize guards the step that creates an entry.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> _serializers = new ConcurrentDictionary<Type, XmlSerializer>();
        private static readonly object _syncSerialize = new object();

        #region XML

        /// <summary>
        /// Appends a new setting without looking for an existing one with the same key. Add(string,
        /// Object) differs: it goes through the indexer and replaces the existing setting.
        /// </summary>
        public void Add(string key, string data) => Add(new SavableSetting() { ID = key, Data = data });

        /// <summary>
        /// Keys are compared with ordinal, case-sensitive string equality, so "Key" and "key" are
        /// different settings.
        /// </summary>
        public Boolean Contains(String key) => this != null && this.Any(s => s.ID == key);

        /// <summary>
        /// Builds a new list on each call, in collection order, so later changes to the settings do
        /// not show in a list already returned.
        /// </summary>
        public List<String> Keys
        {
            get
            {
                return this.Select(s => s.ID).ToList();
            }
        }

        /// <summary>
        /// Holds the Data of every setting, null Data included, in the same order as Keys.
        /// </summary>
        public ICollection Values
        {
            get
            {
                return this.Select(s => s.Data).ToList();
            }
        }
        
        /// <summary>
        /// Removes only the first setting with this key, and does nothing when none matches.
        /// </summary>
        public void Remove(string Key)
        {
            var setting = this.FirstOrDefault(s => s.ID == Key);
            if (setting != null) Remove(setting);
        }
        /// <summary>
        /// When no setting has this key, the collection is only cleared.
        /// </summary>
        public void RemoveAllExcept(string Key)
        {
            // Keeps only the first match; later settings with the same key are cleared along with
            // everything else.
            var setting = this.FirstOrDefault(s => s.ID == Key);
            if (setting != null) setting.Parent = this;
            Clear();
            if (setting != null) Add(setting);
        }
        /// <summary>
        /// Goes through the indexer setter, so an existing setting with this key is replaced rather
        /// than duplicated.
        /// </summary>
        public void Add(string key, Object data)
        {
            this[key] = data;
        }
        public Object this[String Key]
        {
            get
            {
                // Returns the Data of the first setting with this key, or null when there is none,
                // so a missing key and a stored null look the same to callers.
                SavableSetting result = this.FirstOrDefault(s => s.ID == Key);
                return result?.Data;
            }
            set
            {
                // Removes the first match and appends a new setting, which moves the key to the
                // end of the order; with keys A, B, C, setting B gives A, C, B.
                var setting = this.FirstOrDefault(s => s.ID == Key);
                if (setting != null) this.Remove(setting);
                Add(new SavableSetting() { ID = Key, Data = value });
            }
        }

        /// <summary>
        /// Writes one `i` element per setting inside the wrapper element that the XmlSerializer has
        /// already opened. Settings whose Data is null are skipped, so those keys are gone after a
        /// round trip.
        /// </summary>
        public void WriteXml(XmlWriter w)
        {
                foreach (SavableSetting o in this)
                {
                    if (o.Data != null)
                    {
                        w.WriteStartElement("i");

                        // The key has to be the first attribute, because ReadXml takes attribute 0
                        // as the key and attribute 1 as the type.
                        w.WriteAttributeString("k", o.ID);

                        Type t = o.Data.GetType();

                        // ReadXml treats a missing type attribute as a string, so string entries
                        // carry only the key attribute.
                        if (t.ToString() != "System.String")
                            w.WriteAttributeString("t", t.ToString());

                        switch (t.ToString())
                        {
                            case "System.Decimal":
                            case "System.String":
                            case "System.Int32":
                            case "System.UInt32":
                            case "System.Int64":
                            case "System.UInt64":
                            case "System.Double":
                            case "System.Boolean":
                                // Values are written in the invariant culture, so any machine
                                // reads them back alike.
                                w.WriteValue(Convert.ToString(o.Data, CultureInfo.InvariantCulture));
                                break;

                            case "System.DateTime":
                                // Only whole seconds are kept: fractional seconds and the
                                // DateTimeKind are not written.
                                w.WriteValue(((DateTime)o.Data).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
                                break;

                            // Any other type is embedded as raw XML from its own serializer; if
                            // serialization fails the save fails.
                            default:
                                try
                                {
                                    XmlWriterSettings xmlSettings = new XmlWriterSettings();
                                    // The fragment must not start with an XML declaration, since
                                    // WriteRaw places it inside the `i` element.
                                    xmlSettings.OmitXmlDeclaration = true;
                                    xmlSettings.CheckCharacters = false;
                                    xmlSettings.Indent = false;

                                    XmlSerializer xs = new XmlSerializer(t);

                                    StringBuilder sb = new StringBuilder();
                                    XmlWriter xw = XmlWriter.Create(new StringWriter(sb), xmlSettings);

                                    XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                                    // Mapping an empty prefix to an empty namespace stops
                                    // XmlSerializer from adding its default xsi and xsd namespace
                                    // declarations to the root element.
                                    ns.Add(string.Empty, string.Empty);

                                    xs.Serialize(xw, o.Data, ns);
                                    xw.Close();

                                    // WriteRaw copies the text without escaping, so the serialized
                                    // object becomes child elements of `i`, which ReadXml reads
                                    // back with ReadInnerXml.
                                    w.WriteRaw(sb.ToString());
                                }
                                catch (Exception e)
                                {
                                    throw new Exception("XMLHashtable.WriteXml: Unable to serialize type '" + t + "'.", e);
                                }
                                break;
                        }
                        w.WriteEndElement();
                    }
                }
        }

        /// <summary>
        /// Appends the settings found under the current element to this collection without clearing
        /// existing items first. An empty wrapper element is consumed and adds nothing.
        /// </summary>
        public void ReadXml(XmlReader r)
        {
            StringReader sr = null;
            XmlSerializer xs = null;
            bool isEmpty = false;
            Type t = null;
            string key = null;
            string type = null;
            string value = null;
            object oValue = null;

            // MoveToContent skips whitespace and declarations, so IsEmptyElement is tested on the
            // wrapper element itself.
            r.MoveToContent();
            isEmpty = r.IsEmptyElement;
            r.ReadStartElement();

            if (!isEmpty)
            {
                // Each pass handles one `i` element; the loop stops on the wrapper's end tag,
                // which the final ReadEndElement consumes.
                while (r.NodeType != XmlNodeType.EndElement)
                {
                    // Elements with attributes are the form WriteXml produces; elements without
                    // attributes are read as the child-element form in the else branch.
                    if (r.AttributeCount > 0)
                    {
                        // Attributes are taken by position, so the key must come first and the
                        // type second. With a single attribute the type stays empty and the value
                        // is read as a string.
                        key = r.GetAttribute(0);
                        type = String.Empty;

                        if (r.AttributeCount > 1)
                            type = r.GetAttribute(1);

                        switch (type)
                        {
                            // The wrapper tags are stripped for values that were saved as
                            // serialized XML.
                            case "System.Decimal":
                                // Content is read as inner XML and any `<decimal>` wrapper is
                                // removed, so both plain text and serialized-decimal content
                                // parse. Empty content adds no setting at all for this key.
                                value = r.ReadInnerXml();
                                oValue = null;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    value = value.Replace("<decimal>", "").Replace("</decimal>", "");
                                    if (!string.IsNullOrEmpty(value))
                                    {
                                        Add(new SavableSetting(){ ID = key, Data = Convert.ToDecimal(value, CultureInfo.InvariantCulture) });
                                    }
                                }
                                break;

                            case "":
                            case "System.String":
                                // ReadElementString reads the text content and moves past the
                                // closing tag, so these cases need no separate ReadEndElement.
                                value = r.ReadElementString("i");
                                Add(new SavableSetting(){ID = key, Data = value });
                                break;

                            case "System.UInt32":
                                value = r.ReadElementString("i");
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToUInt32(value, CultureInfo.InvariantCulture) });
                                break;

                            case "System.UInt64":
                                value = r.ReadElementString("i");
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToUInt64(value, CultureInfo.InvariantCulture) });
                                break;

                            case "System.Double":
                                value = r.ReadElementString("i");
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToDouble(value, CultureInfo.InvariantCulture) });
                                break;

                            case "System.Int32":
                                value = r.ReadElementString("i");

                                // HACK: to fix bad data saved in certain clients
                                if (key.Equals("DetailsViewModuleStyle"))
                                {
                                    if (int.Parse(value, CultureInfo.InvariantCulture) > 4)
                                    {
                                        value = "0";
                                    }
                                }
                                
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToInt32(value, CultureInfo.InvariantCulture) });
                                break;

                            case "System.Int64":
                                value = r.ReadElementString("i");
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToInt64(value, CultureInfo.InvariantCulture) });
                                break;

                            case "System.Boolean":
                                // ReadElementString fails when the element holds child elements.
                                // The fallback reads the inner XML, and any `<boolean>` wrapper is
                                // stripped before Convert.ToBoolean, which accepts "True" or
                                // "False" in any letter case.
                                try
                                {
                                    value = r.ReadElementString("i");
                                }
                                catch (Exception)
                                {
                                    value = r.ReadInnerXml();
                                    r.ReadEndElement();
                                }
                                if (value.Contains("<")) value = value.Replace("<boolean>", "").Replace("</boolean>", "");
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToBoolean(value) });
                                break;

                            case "System.DateTime":
                                value = r.ReadElementString("i");
                                // Text in the `yyyy-MM-dd HH:mm:ss` shape written by WriteXml
                                // parses back with Kind Unspecified.
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToDateTime(value, CultureInfo.InvariantCulture) });
                                break;

                            default:
                                value = r.ReadInnerXml();
                                oValue = null;
                                if (value != string.Empty)
                                {                               
                                    // Element names `XMLHashtable` are changed to
                                    // `SavableSettings`, and a fixed default xmlns attribute is
                                    // removed before deserializing. Empty content skips all of
                                    // this and stores the key with null Data.
                                    value = value.Replace("<XMLHashtable>", "<SavableSettings>");
                                    value = value.Replace("<XMLHashtable ", "<SavableSettings ");
                                    value = value.Replace("</XMLHashtable>", "</SavableSettings>");
                                    value = value.Replace(" xmlns=\"http://tempuri.org/\"", string.Empty);

                                    sr = new StringReader(value);

                                    // Type names here resolve only through the callback. When t is
                                    // null, the setting is still added under its key with null
                                    // Data.
                                    if (SavableOptions.SavableCallback != null)
                                        t = SavableOptions.SavableCallback.GetTypeFromString(type);

                                    if (t != null)
                                    {
                                        // Takes the serializer from GetSerializerFor, so each
                                        // type's serializer is built once and then shared.
                                        xs = GetSerializerFor(t);
                                        try
                                        {
                                            oValue = xs.Deserialize(sr);
                                        }
                                        catch (Exception e)
                                        {
                                            // A failure stops the whole read, and settings already
                                            // added by this call stay in the collection.
                                            throw new Exception("XMLHashtable.ReadXml: Unable to deserialize type '" + type + "'.", e);
                                        }
                                    }
                                    else
                                    {
                                        oValue = null;
                                    }
                                }
                                
                                Add(new SavableSetting(){ ID = key, Data = oValue });
                                break;
                        }
                    }
                    else
                    {
                        // In the child-element form, `i` holds `k`, `t` and `v` elements in that
                        // order. ReadElementString with a name throws XmlException when the next
                        // element has a different name.
                        r.ReadStartElement("i");

                        key = r.ReadElementString("k");
                        // The key `FlashInfo` is stored as `Flash`, and the next step maps the
                        // matching type name the same way.
                        if (key.Equals("FlashInfo"))
                        {
                            key = "Flash";
                        }

                        type = r.ReadElementString("t");
                        if (type.Equals("Tortevio.Flash.FlashInfo"))
                        {
                            type = "Tortevio.Presentation.Modules.Flash.FlashInfo";
                        }

                        switch (type)
                        {
                            case "System.String":
                                value = r.ReadElementString("v");
                                Add(new SavableSetting(){ ID = key, Data = value });
                                break;

                            case "System.Int32":
                                value = r.ReadElementString("v");

                                // HACK: to fix bad data saved in certain clients
                                if (key.Equals("DetailsViewModuleStyle"))
                                {
                                    if (int.Parse(value) > 4)
                                    {
                                        value = "0";
                                    }
                                }

                                Add(new SavableSetting(){ ID = key, Data = Convert.ToInt32(value) });
                                break;
                            
                            case "System.Double":
                                value = r.ReadElementString("v");
                                // Unlike the attribute form, the conversions in this form use the
                                // thread's current culture; under a culture with a comma decimal
                                // separator, "1.5" does not read as 1.5.
                                Add(new SavableSetting(){ ID = key, Data = Convert.ToDouble(value) });
                                break;

                            default:
                              
                                // ReadStartElement moves inside `v`, ReadOuterXml takes the
                                // serialized element there including its own tags, and
                                // ReadEndElement then closes `v`.
                                r.ReadStartElement("v");
                               
                                value = r.ReadOuterXml();
                                
                                // For the `Flash` key, element names in the XML are renamed by
                                // plain text replacement before deserializing.
                                if (key.Equals("Flash"))
                                {
                                    value = value.Replace("FormElements", "FlashVars");
                                    value = value.Replace("Skalering", "Scaling");
                                    value = value.Replace("AlternativTekst", "AlternativeText");
                                }
                                
                                r.ReadEndElement();

                                oValue = null;
                                if (value != string.Empty)
                                {
                                    try
                                    {
                                        oValue = null;
                                        sr = new StringReader(value);

                                        // With no callback the type stays unresolved.
                                        t = SavableOptions.SavableCallback?.GetTypeFromString(type);

                                        if (t != null)
                                        {
                                            xs = new XmlSerializer(t);
                                            oValue = xs.Deserialize(sr);
                                        }
                                        else
                                        {
                                            // An unresolved type under the Tortevio namespace, or
                                            // XML that carries xsi declarations, is kept as its
                                            // raw XML string. Other unresolved types only add a
                                            // warning during an upgrade.
                                            if (type.StartsWith("Tortevio.") || value.Contains("xmlns:xsi"))
                                            {
                                                Add(new SavableSetting() { ID = key, Data = value });
                                            }
                                            else
                                            {
                                                if (!value.Contains("xmlns:xsi"))
                                                {
                                                    if (isUpgrading)
                                                        SavableSettings.AddUpgradeWarning("XMLHashtable.ReadXml: Unable to find type '" + type + "'.");
                                                }
                                            }
                                            oValue = null;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any failure in this block is rethrown with the type name
                                        // and the raw XML in the message.
                                        throw new Exception("Error reading from XML. objecttype: " + type + " sValue:" + value, e);
                                    }
                                }
                                
                                // This is false only for an unresolved type under `Tortevio.`
                                // whose XML has xsi declarations, a case where the raw-XML branch
                                // has already stored a string. Otherwise a null-Data entry is
                                // added only if the key is not present yet, so a raw string stored
                                // above wins, and so does an earlier element with the same key.
                                if (t != null || !type.StartsWith("Tortevio.") || !value.Contains("xmlns:xsi"))
                                {
                                    if(!this.Any(s => s.ID == key))
                                        Add(new SavableSetting(){ ID = key, Data = oValue });
                                }
                                break;
                        }
                        // Closes the `i` element of the child-element form; the reads in the
                        // attribute form have already moved past theirs.
                        r.ReadEndElement();
                    }

                    // Skips whitespace between `i` elements so the loop test sees either the next
                    // element or the wrapper's end tag.
                    r.MoveToContent();
                }

                r.ReadEndElement();
            }
        }

        /// <summary>
        /// Double-checked lookup. The first check avoids the lock once a type is cached, and the
        /// second, inside the lock, keeps two threads from each building a serializer for the same
        /// type.
        /// </summary>
        static XmlSerializer GetSerializerFor(Type oType)
        {
            if (_serializers.ContainsKey(oType)) return _serializers[oType]; else
            lock (_syncSerialize)
            {
                if (_serializers.ContainsKey(oType)) return _serializers[oType];
                return _serializers[oType] = new XmlSerializer(oType);
            }
        }

        #endregion

        #region UPGRADE WARNINGS STACK (STATIC)
        /// <summary>
        /// Shared by all instances and threads, and guarded by locking on the list itself. Entries
        /// stay until ClearUpgradeWarnings is called.
        /// </summary>
        static ArrayList _Warnings = new ArrayList();
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static void AddUpgradeWarning(string sMessage)
        {
            lock (_Warnings)
            {
                _Warnings.Add(sMessage);
            }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static ArrayList GetUpgradeWarnings()
        {
            lock (_Warnings)
            {
                // Returns a shallow copy, so callers can enumerate it while other threads keep
                // adding warnings.
                return (ArrayList)_Warnings.Clone();
            }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static void ClearUpgradeWarnings()
        {
            lock (_Warnings)
            {
                _Warnings.Clear();
            }
        }
        #endregion

        /// <summary>
        /// Read by ReadXml: while true, unresolved non-Tortevio types in the child-element form add
        /// an upgrade warning. Being static, it affects every ReadXml call on any thread.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public static bool isUpgrading = false;

        /// <summary>
        /// IXmlSerializable schema hook; null is the value this interface expects.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// A stored value is cast to T, which throws InvalidCastException if another type is
        /// stored. A missing key or null value yields a new T, stored only when store is true, so
        /// two calls to GetOrCreate&lt;List&lt;int&gt;&gt;("a") without store return two different
        /// lists.
        /// </summary>
        public T GetOrCreate<T>(string key, bool store = false) where T : new()
        {
            var v = this[key];
            if (v == null)
            {
                var t = new T();
                if (store) this[key] = t;
                return t;
            }
            return (T)v;
        }

        /// <summary>
        /// Passes the stored value, or defaultValue when the key is missing or null, to callback,
        /// and stores the callback's result when store is true. Nothing is returned, so the result
        /// is seen only inside the callback or in the stored setting.
        /// </summary>
        public void GetOrCreate<T>(string key, T defaultValue, bool store, Func<T, T> callback)
        {
            var v = this[key];
            T value = defaultValue;
            if (v != null) value = (T)v;
            var t = callback(value);
            if (store) this[key] = t;
        }

        public override string ToString()
        {
            return $"{GetType().Name}: {Count} items";
        }
    }
}
