/*
 * Numbered, named group that holds a SavableValues collection.
 */
namespace Tortevio.Savable
{
    public class SavableValueGroup : Savable<SavableValueGroup>
    {
        [System.Xml.Serialization.XmlAttribute]
        public long ID { get; set; }
        [System.Xml.Serialization.XmlAttribute]
        public string Name { get; set; }

        public SavableValues Values { get; set; }
        
        public override SavableValueGroup Clone(ISavable parent)
        {
            var clone = new SavableValueGroup() { ID = ID, Name = Name };
            // The values are cloned with the new group as their parent, and a null Values stays
            // null; the clone's own Parent is set after that.
            clone.Values = Values?.Clone(clone);
            clone.Parent = parent;
            return clone;
        }
    }
}
