/*
 * Describes a node in a tree of saveable objects: it knows its parent, can walk up to its parents
 * and root, build a link to itself, and save with a message.
 */
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json;
using System.Text.Json.Serialization;

namespace Tortevio.Savable
{
    public interface ISavable
    {
        [System.Xml.Serialization.XmlIgnore]
        [Newtonsoft.Json.JsonIgnore]
        [System.Text.Json.Serialization.JsonIgnore]
        ISavable Parent { get; set; }

        string ToObjectLink();
        T FindParent<T>() where T : ISavable;
        IEnumerable<ISavable> GetParents();
        SavableObjectLinkDef GetObjectLinkDef();
        bool Save(string message);

        ISavable GetRoot();
    }
}
