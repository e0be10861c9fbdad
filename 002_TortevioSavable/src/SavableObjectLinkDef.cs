/*
 * Builds and caches, per type, a description of how a [Savable] class appears in object-link
 * paths, and converts between objects and those paths. A path is a slash-separated list of
 * segments, each a short name optionally followed by a colon and an ID, such as /A:1/B.
 * ToObjectLink builds it by walking Parent upward from an object. FromObjectLink resolves each
 * segment in turn, asking SavableOptions.SavableCallback for root objects and otherwise stepping
 * into the previous object's matching member or collection item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Tortevio.Savable
{
    public class SavableObjectLinkDef
    {
        /// <summary>
        /// These caches are filled by GetObjectLinkDefByType; short names must be unique across
        /// types, since Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static Dictionary<Type, SavableObjectLinkDef> ObjectLinkDefByType = new Dictionary<Type, SavableObjectLinkDef>();
        private static Dictionary<string, SavableObjectLinkDef> ObjectLinkDefByName = new Dictionary<string, SavableObjectLinkDef>();
        public string ShortName;
        public Type Type;
        public Dictionary<string, ICustomAttributeProvider> Fields;
        public ICustomAttributeProvider IDField;
        public bool isCollection = false;
        public static SavableObjectLinkDef GetObjectLinkDefByType(Type type)
        {
            SavableObjectLinkDef result;
            // A cached definition is returned at once; types without [Savable] return null and are
            // not cached, so their attribute lookup repeats on each call.
            ObjectLinkDefByType.TryGetValue(type, out result);
            if (result != null) return result;
            var ca = type.GetCustomAttribute<SavableAttribute>();
            if (ca == null) return null;
            var fis = type.GetFields();
            result = new SavableObjectLinkDef {
                ShortName=ca?.ObjectShortName,
                Fields = new Dictionary<string, ICustomAttributeProvider>(), 
                Type = type,
                isCollection = type.GetInterface(nameof(IEnumerable)) != null
            };

            // The definition is registered before the members are scanned, so a member whose type
            // leads back to this type finds the cached entry instead of recursing without end.
            ObjectLinkDefByType.Add(result.Type, result);
            ObjectLinkDefByName.Add(result.ShortName, result);
            // Settings types register their Data property under the key "-", which FromObjectLink
            // uses when no short name matches.
            if (typeof(ISavableSetting).IsAssignableFrom(type))
                result.Fields.Add("-", type.GetProperty("Data"));
            foreach (var item in fis)
            {
                var ca2 = item.GetCustomAttribute<SavableIDAttribute>();
                if (ca2 != null)
                {
                    // A member with [SavableID] becomes the ID and is not also registered as a
                    // child; if several carry it, the last one scanned wins.
                    result.IDField = item;
                    continue;
                }
                // Only members whose type implements ISavable are considered; a throwaway instance
                // is created to read its definition, and the first member found for a short name
                // wins.
                if (!item.FieldType.GetInterfaces().Contains(typeof(ISavable))) continue;
                var s = (ISavable)Activator.CreateInstance(item.FieldType);
                if (s == null) continue;
                var ldef = s.GetObjectLinkDef();
                if (ldef == null) continue;
                if (!result.Fields.ContainsKey(ldef.ShortName))
                    result.Fields.Add(ldef.ShortName, item);
            }
            var pis = type.GetProperties();
            foreach (var item in pis)
            {
                var ca2 = item.GetCustomAttribute<SavableIDAttribute>();
                if (ca2 != null)
                {
                    result.IDField = item;
                    continue;
                }
                if (!item.PropertyType.GetInterfaces().Contains(typeof(ISavable))) continue;
                var s = (ISavable)Activator.CreateInstance(item.PropertyType);
                if (s == null) continue;
                var ldef = s.GetObjectLinkDef();
                if (ldef == null) continue;
                if (!result.Fields.ContainsKey(ldef.ShortName))
                    result.Fields.Add(ldef.ShortName, item);
            }
            return result;
        }

        public static object FromObjectLink(string olink)
        {
            ISavable lastobj = null;
            ISavable obj = null;
            SavableObjectLinkDef objdef = null;
            SavableObjectLinkDef lastobjdef = null;
            Type objtype = null;
            string[] objects = olink.Split('/');
            foreach (var item in objects)
            {
                obj = null;
                objdef = null;
                objtype = null;
                if (String.IsNullOrEmpty(item)) continue;
                var objecttypestring = item;
                string objectvaluestring="";
                // For a segment like B:7, B is the short name and 7 the value; only the text
                // between the first and second colon is kept.
                if (objecttypestring.Contains(":"))
                {
                    var splittedstring = item.Split(':');
                    objecttypestring = splittedstring[0];
                    objectvaluestring = splittedstring[1];
                }
                (objtype, obj) = SavableOptions.SavableCallback.GetRootObject(objecttypestring, objectvaluestring);
                // Every segment is offered to the callback first; when it returns a type with a
                // definition, the object it returned is used and the previous object is not
                // consulted.
                if (objtype != null) objdef = GetObjectLinkDefByType(objtype);

                if (objdef == null && lastobjdef != null)
                {
                    if (lastobjdef.isCollection)
                    {
                        // Children are matched by the string form of their ID member, using the
                        // definition of the first child for all of them, so segment value 7
                        // matches a child whose ID is the integer 7.
                        foreach (ISavable child in (IEnumerable)lastobj)
                        {
                            if (objdef == null)
                                objdef = child.GetObjectLinkDef();
                            if (objdef?.IDField == null) continue;
                            string childid = null;
                            if (objdef.IDField is FieldInfo)
                                childid = ((FieldInfo)objdef.IDField).GetValue(child)?.ToString();
                            if (objdef.IDField is PropertyInfo)
                                childid = ((PropertyInfo)objdef.IDField).GetValue(child)?.ToString();
                            if (objectvaluestring == childid)
                            {
                                obj = child;
                                break;
                            }
                        }
                        if (obj == null)
                        {
                            throw new Exception($"No item with value \"{objectvaluestring}\" was found in method {lastobj.GetType()}");
                        }
                    }
                    else
                    {
                        // For a non-collection step, the member registered under the segment's
                        // short name is read, with the "-" entry as the fallback.
                        ICustomAttributeProvider fieldinfo = lastobjdef.Fields.FirstOrDefault(f => f.Key == objecttypestring).Value
                            ?? lastobjdef.Fields.FirstOrDefault(f => f.Key == "-").Value;
                        if (fieldinfo == null) throw new Exception("Missing key " + objecttypestring);
                        if (fieldinfo is FieldInfo) obj = (ISavable)((FieldInfo)fieldinfo).GetValue(lastobj);
                        if (fieldinfo is PropertyInfo) obj = (ISavable)((PropertyInfo)fieldinfo).GetValue(lastobj);
                        objdef = obj?.GetObjectLinkDef();
                    }
                }
                if (obj == null) return null;
                lastobj = obj;
                lastobjdef = objdef;
            }
            return obj;
        }

        public static string ToObjectLink(ISavable obj)
        {
            StringBuilder sb = new StringBuilder();
            // Caps the walk at 150 levels, so a Parent cycle throws instead of looping forever.
            int i = 150;
            for (ISavable item = obj; item != null; item = item.Parent)
            {
                SavableObjectLinkDef def = item.GetObjectLinkDef();
                // The walk stops at the first node without [Savable] and returns the path built so
                // far, which then starts below that node.
                if (def == null) return sb.ToString();
                string id = null;
                if (def.IDField != null)
                {
                    if (def.IDField is FieldInfo)
                        id = ((FieldInfo)def.IDField).GetValue(item)?.ToString();
                    if (def.IDField is PropertyInfo)
                        id = ((PropertyInfo)def.IDField).GetValue(item)?.ToString();
                }
                if (id == null)
                {
                    // Each node is prepended, so the root ends up first: a node B with no ID under
                    // A with ID 1 gives /A:1/B.
                    sb.Insert(0, "/" + def.ShortName);
                }
                else
                {
                    sb.Insert(0, "/" + def.ShortName + ":" + id);
                }
                i--;
                if (i <= 0)
                    throw new StackOverflowException("infinite loop in toopath: " + sb.ToString());
            }
            return sb.ToString();
        }

    }
}
