/*
 * A List-derived counterpart of SafeSavableCollection. It sets each added or inserted item's
 * Parent to the collection, walks the Parent chain for Save, GetRoot and FindParent, and clones
 * into a new TCloneResult. Add and Insert hide rather than override the List methods, so calls
 * made through a List<T> or IList<T> reference, and List members not redeclared here such as
 * AddRange, store items without setting Parent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Tortevio.Savable
{
    public abstract class SavableCollection<T, TCloneResult> : List<T>, ICloneable<TCloneResult>, ISavable
        where T : Savable<T> 
        where TCloneResult : SavableCollection<T, TCloneResult>
    {
        public new T this[int Index] { get => base[Index]; set => base[Index] = value; }
        public SavableObjectLinkDef GetObjectLinkDef() => SavableObjectLinkDef.GetObjectLinkDefByType(this.GetType());
        public static TCloneResult FromObjectLink(string olink)
        {
            var item = SavableObjectLinkDef.FromObjectLink(olink);
            if (item == null || typeof(TCloneResult) != item.GetType()) return null;
            return (TCloneResult)item;
        }
        public string ToObjectLink() => SavableObjectLinkDef.ToObjectLink(this);
        /// <summary>
        /// Virtual, so a subclass can change how items are attached; returning the concrete type
        /// lets calls be chained.
        /// </summary>
        public virtual TCloneResult Add(T item)
        {
            item.Parent = this;
            base.Add(item);
            return (TCloneResult)this;
        }
        public TCloneResult Add(IEnumerable<T> items)
        {
            if (items == null) return (TCloneResult)this;
            foreach (var item in items)
                Add(item);
            return (TCloneResult)this;
        }
        public IEnumerable<ISavable> GetParents()
        {
            for (var item = (ISavable)this; item != null; item = item.Parent)
                yield return item;
        }
        public ISavable GetRoot()
        {
            if (Parent == null) return this;
            return Parent.GetRoot();
        }
        [XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        public ISavable Parent { get; set; }
        public bool ShouldSerializeParent() => false;
        public virtual T GetChild(int id)
        {
            return null;
        }
        public T1 FindParent<T1>() where T1 : ISavable
        {
            if (Parent == null) return default(T1);
            if (Parent is T1) return (T1)Parent;
            return Parent.FindParent<T1>();
        }
        public new void Insert(int index, T item)
        {
            item.Parent = this;
            base.Insert(index, item);
        }
        public virtual TCloneResult Clone(ISavable parent)
        {
            // TCloneResult needs a public parameterless constructor; each item is cloned with the
            // new collection as its parent, and null items or clones are skipped.
            TCloneResult result = (TCloneResult)Activator.CreateInstance(typeof(TCloneResult));
            foreach (T item in this)
            {
                var citem = item?.Clone(result);
                if (citem == null) continue;
                citem.Parent = result;
                result.Add(citem);
            }
            result.Parent = parent;
            return result;
        }
        public virtual bool Save(string message)
        {
            if (Parent == null) return false;
            return Parent.Save(message);
        }
    }
}
