/*
 * Fixture types for the Savable tests: savable objects and collections tagged with short Savable
 * names, value types that carry children or sit in a sub-namespace, and a callback that resolves
 * root objects and type names. Clone methods hand the new copy down as parent, so nested settings,
 * items and values attach to the copy rather than to the source. TestCallback keeps the Root the
 * tests register and answers lookups for it, and the callback slot it fills is shared across
 * tests, hence the serial test run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

// SavableOptions.SavableCallback is process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tortevio.Savable.Tests
{
    [Savable("Root")]
    public class Root : Savable<Root>, ISavableSettings
    {
        [SavableID]
        public string ID { get; set; }
        public SavableSettings Settings { get; set; }
        public Items Items { get; set; }
        public SavableValues Values { get; set; }
        /// <summary>
        /// Save appends every message here so tests can check which saves happened and in what
        /// order; Save always reports success.
        /// </summary>
        public List<string> Saved = new List<string>();

        public override bool Save(string message)
        {
            Saved.Add(message);
            return true;
        }

        public override Root Clone(ISavable parent)
        {
            // Parent and ID are set before the children are cloned so each child can be given the
            // new Root as its parent; a null member stays null.
            var clone = new Root { Parent = parent, ID = ID };
            clone.Settings = Settings?.Clone(clone);
            clone.Items = Items?.Clone(clone);
            clone.Values = Values?.Clone(clone);
            return clone;
        }
    }

    [Savable("It")]
    public class Item : Savable<Item>
    {
        [SavableID]
        public int Number { get; set; }

        public override Item Clone(ISavable parent) => new Item { Parent = parent, Number = Number };
    }

    [Savable("Its")]
    public class Items : SavableCollection<Item, Items>
    {
    }

    [Savable("Safe")]
    public class SafeItems : SafeSavableCollection<Item, SafeItems>
    {
    }

    [Savable("X")]
    public class Payload : Savable<Payload>
    {
        public override Payload Clone(ISavable parent) => new Payload { Parent = parent };
    }

    /// <summary>
    /// Setting data that clones itself without being ISavable.
    /// </summary>
    public class Plain : ICloneable<Plain>
    {
        public string Name { get; set; }

        public Plain Clone(ISavable parent) => new Plain { Name = Name };
    }

    /// <summary>
    /// A value type that keeps its children, and that other values convert to in upper case.
    /// </summary>
    public class Node : SavableValue
    {
        public string Value { get; set; }
        /// <summary>
        /// Initialised so a Node built with the parameterless constructor serializes an empty
        /// Children list instead of failing on null.
        /// </summary>
        public List<Node> Children = new List<Node>();

        public Node()
        {
        }

        public Node(SavableValueSerialized serialized)
        {
            ID = serialized.ID;
            Name = serialized.Name;
            Value = serialized.Value?.ToUpperInvariant();
            // Children are rebuilt recursively as Nodes, and a null list becomes an empty one.
            Children = serialized.Children?.Select(c => new Node(c)).ToList() ?? new List<Node>();
        }

        /// <summary>
        /// Type is the runtime type, so a Node serializes as Node; children serialize recursively,
        /// so a whole tree converts in one call.
        /// </summary>
        public override SavableValueSerialized Serialize() => new SavableValueSerialized
        {
            ID = ID, Name = Name, Type = GetType(), Value = Value, Children = Children.Select(c => c.Serialize()).ToList()
        };
    }

    public class TestCallback : ISavableCallback
    {
        public Root Root;

        public (Type typ, ISavable savable) GetRootObject(string typeString, string typeID)
        {
            // Only the registered Root matches, and only for type string 'Root' with its ID; any
            // other request gets a pair of nulls.
            if (typeString == "Root" && typeID == Root?.ID)
                return (typeof(Root), Root);
            return (null, null);
        }

        public Type GetTypeFromString(string typeString)
        {
            // Searches every loaded assembly for the full type name and takes the first hit, or
            // null when no assembly has it.
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeString)).FirstOrDefault(t => t != null);
        }
    }
}

namespace Tortevio.Savable.Values.Extra
{
    /// <summary>
    /// A value type in a sub-namespace of the built-in values.
    /// </summary>
    public class Note : Text
    {
        public Note()
        {
        }

        public Note(SavableValueSerialized serialized) : base(serialized)
        {
        }
    }
}
