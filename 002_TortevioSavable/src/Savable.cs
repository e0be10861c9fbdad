/*
 * Base class for an object in a tree of ISavable nodes linked by Parent. It walks up that chain to
 * find the root, the nearest ancestor of a given type, or the node that handles Save. It builds
 * and resolves path-style object links through SavableObjectLinkDef. T is the concrete subclass,
 * returned by Clone and FromObjectLink.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Tortevio.Savable
{
    public abstract class Savable<T> : ISavable, ICloneable<T>
    {
        public abstract T Clone(ISavable parent);

        public SavableObjectLinkDef GetObjectLinkDef() => SavableObjectLinkDef.GetObjectLinkDefByType(this.GetType());
        public static T FromObjectLink(string olink)
        {
            var item = SavableObjectLinkDef.FromObjectLink(olink);
            // Gives default, null for reference types, also when the link resolves to an object
            // whose runtime type is not exactly T.
            if (item == null || typeof(T) != item.GetType()) return default(T);
            return (T)item;
        }
        public string ToObjectLink() => SavableObjectLinkDef.ToObjectLink(this);
        public IEnumerable<ISavable> GetParents()
        {
            for (var item = (ISavable)this; item != null; item = item.Parent)
                yield return item;
        }
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ISavable Parent { get; set; }
        public bool ShouldSerializeParent() => false;
        public virtual TChild GetChild<TChild>() where TChild : ISavable
        {
            return default(TChild);
        }
        public ISavable GetRoot()
        {
            if (Parent == null) return this;
            return Parent.GetRoot();
        }
        public T1 FindParent<T1>() where T1 : ISavable
        {
            if (Parent == null) return default(T1);
            if (Parent is T1) return (T1)Parent;
            return Parent.FindParent<T1>();
        }
        public virtual bool Save(string message)
        {
            if (Parent == null) return false;
            return Parent.Save(message);
        }
    }
}
