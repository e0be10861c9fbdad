namespace Tortevio.Savable
{
    public class SavableValueGroups : SavableCollection<SavableValueGroup, SavableValueGroups>
    {
        public SavableValueDefs Definitions { get; set; }

        /// <summary>
        /// Groups are parented to the new collection, but the definitions are parented to the outer
        /// parent. The collection's own parent is not set.
        /// </summary>
        public override SavableValueGroups Clone(ISavable parent)
        {
            var clone = new SavableValueGroups();
            foreach (var group in this) clone.Add(group.Clone(clone));
            clone.Definitions = Definitions?.Clone(parent);
            return clone;
        }
    }
}
