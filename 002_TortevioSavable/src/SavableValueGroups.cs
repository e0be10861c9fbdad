/*
 * Collection of SavableValueGroup items that also carries a SavableValueDefs set.
 */
namespace Tortevio.Savable
{
    public class SavableValueGroups : SavableCollection<SavableValueGroup, SavableValueGroups>
    {
        public SavableValueDefs Definitions { get; set; }

        /// <summary>
        /// Groups and definitions are parented to the new collection.
        /// </summary>
        public override SavableValueGroups Clone(ISavable parent)
        {
            var clone = new SavableValueGroups();
            // Groups are cloned in their current order, and a null Definitions stays null on the
            // clone.
            foreach (var group in this) clone.Add(group.Clone(clone));
            clone.Definitions = Definitions?.Clone(clone);
            clone.Parent = parent;
            return clone;
        }
    }
}
