/*
 * An abstract list of Savable items that also takes part in the parent chain. Adding or inserting
 * an item sets the item's Parent to the collection, and Save, GetRoot and FindParent walk up
 * through Parent. Storage is a private List: the Safe methods replace it under a lock with a
 * modified copy, while the other mutators change it in place. TCloneResult is the concrete
 * subclass, so fluent Add calls and Clone return that type; Clone needs it to have a public
 * parameterless constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Tortevio.Savable
{
    public abstract class SafeSavableCollection<T, TCloneResult> : IList<T>, ICloneable<TCloneResult>, ISavable
        where T : Savable<T> 
        where TCloneResult : SafeSavableCollection<T, TCloneResult>
    {
        public T this[int Index] { get => _storage[Index]; set => _storage[Index] = value; }
        public SavableObjectLinkDef GetObjectLinkDef() => SavableObjectLinkDef.GetObjectLinkDefByType(this.GetType());
        public static TCloneResult FromObjectLink(string olink)
        {
            var item = SavableObjectLinkDef.FromObjectLink(olink);
            // Only an exact runtime type match is returned; a link resolving to a subclass or to
            // another type yields null.
            if (item == null || typeof(TCloneResult) != item.GetType()) return null;
            return (TCloneResult)item;
        }
        public string ToObjectLink() => SavableObjectLinkDef.ToObjectLink(this);

        public void AddRange(IEnumerable<T> items)
        {
            _storage.AddRange(items);
        }
        public TCloneResult SafeAdd(T item)
        {
            lock (_lock)
            {
                item.Parent = this;
                // Copy then swap: the old list is left untouched, so an enumerator already running
                // over it is not invalidated by this change.
                var s = _storage.ToList();
                s.Add(item);
                _storage = s;
            }
            return (TCloneResult)this;
        }
        private object _lock = new object();
        public TCloneResult Add(T item)
        {
            item.Parent = this;
            _storage.Add(item);
            return (TCloneResult)this;
        }
        void ICollection<T>.Add(T item)
        {
            item.Parent = this;
            _storage.Add(item);
        }
        public int RemoveAll(Predicate<T> match)
        {
            return _storage.RemoveAll(match);
        }
        public void RemoveAt(int index)
        {
            _storage.RemoveAt(index);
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
            // Yields this collection first, then each ancestor, stopping after the one with no
            // Parent.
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
        private List<T> _storage = new List<T>();
        public int Count { get => _storage.Count; }
        public bool IsReadOnly { get => false; }
        /// <summary>
        /// This is the ShouldSerialize{Property} pattern honoured by Newtonsoft.Json and
        /// XmlSerializer; returning false keeps Parent out of the output.
        /// </summary>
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
        public void Insert(int index, T item)
        {
            item.Parent = this;
            _storage.Insert(index, item);
        }
        public void SafeInsert(int index, T item)
        {
            lock (_lock)
            {
                item.Parent = this;
                var s = _storage.ToList();
                s.Insert(index, item);
                _storage = s;
            }
        }
        public virtual TCloneResult Clone(ISavable parent)
        {
            // Each item is cloned with the new collection as its parent and added through Add,
            // which sets Parent again. Null items and null clones are skipped, so the copy can be
            // shorter than the source.
            TCloneResult result = (TCloneResult)Activator.CreateInstance(typeof(TCloneResult));
            foreach (T item in this)
            {
                var cloneitem = item?.Clone(result);
                if (cloneitem == null) continue;
                cloneitem.Parent = result;
                result.Add(cloneitem);
            }
            result.Parent = parent;
            return result;
        }
        public virtual bool Save(string message)
        {
            // A collection with no parent cannot save and reports false; otherwise the request is
            // passed up to Parent.
            if (Parent == null) return false;
            return Parent.Save(message);
        }
        public int IndexOf(T item) => _storage.IndexOf(item);
        public void SafeRemoveAt(int index)
        {
            lock (_lock)
            {
                var s = _storage.ToList();
                s.RemoveAt(index);
                _storage = s;
            }
        }
        public void Clear()
        {
            // A new list is swapped in rather than the old one being emptied, so a running
            // enumeration keeps its items; the removed items keep their Parent.
            _storage = new List<T>();
        }
        public bool Contains(T item) => _storage.Contains(item);
        public void CopyTo(T[] array, int arrayIndex) => _storage.CopyTo(array, arrayIndex);
        public bool Remove(T item) => _storage.Remove(item);
        public bool SafeRemove(T item)
        {
            lock (_lock)
            {
                var s = _storage.ToList();
                // When the item is absent, the copy is discarded and the stored list stays as it
                // was.
                if (!s.Remove(item)) return false;
                _storage = s;
                return true;
            }
        }
        public IEnumerator<T> GetEnumerator() => _storage.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _storage.GetEnumerator();
    }
}
