/*
 * Tests the parent tree formed by Root, Items, Item, SafeItems and settings. It covers walking up
 * to parents and the root, saving through the root, object links in both directions, deep clones,
 * and the safe-change methods of SafeItems. The constructor builds root r1 with two items and
 * places it in the global TestCallback. The link tests depend on this, since the callback resolves
 * a link's first segment.
 */
using System;
using System.Linq;
using Xunit;

namespace Tortevio.Savable.Tests
{
    public class SavableTreeTests
    {
        readonly Root root;

        public SavableTreeTests()
        {
            root = new Root { ID = "r1" };
            root.Settings = new SavableSettings { Parent = root };
            root.Items = new Items { Parent = root };
            // Add returns the collection so calls chain, and each added item gets the collection
            // as its parent.
            root.Items.Add(new Item { Number = 1 }).Add(new Item { Number = 2 });
            SavableOptions.SavableCallback = new TestCallback { Root = root };
        }

        [Fact]
        public void TreeFindsItsParentsAndSavesAtTheRoot()
        {
            Item item = root.Items[1];

            Assert.Same(root, item.GetRoot());
            Assert.Same(root, item.FindParent<Root>());
            Assert.Null(item.FindParent<SafeItems>());
            // GetParents starts with the object itself and ends at the root.
            Assert.Equal(new ISavable[] { item, root.Items, root }, item.GetParents());
            Assert.True(item.Save("changed"));
            // Save reaches the root, which records the text and reports true.
            Assert.Equal(new[] { "changed" }, root.Saved);
            // An item with no parent has no root to save through, so Save returns false.
            Assert.False(new Item().Save("alone"));
        }

        [Fact]
        public void ObjectLinksGoThroughPropertiesItemsAndSettingData()
        {
            var payload = new Payload();
            var setting = new SavableSetting { ID = "obj", Data = payload };
            // The payload hangs under a setting's Data, so links can pass through setting data.
            payload.Parent = setting;
            root.Settings.Add(setting);

            Assert.Equal("/Root:r1/Its/It:2", root.Items[1].ToObjectLink());
            Assert.Same(root.Items[1], Item.FromObjectLink("/Root:r1/Its/It:2"));
            Assert.Same(root.Items, Items.FromObjectLink("/Root:r1/Its"));
            // A link that leads to an object of another type gives null for that type.
            Assert.Null(Payload.FromObjectLink("/Root:r1/Its/It:2"));
            Assert.Equal("/Root:r1/SSs/SS:obj/X", payload.ToObjectLink());
            Assert.Same(payload, Payload.FromObjectLink("/Root:r1/SSs/SS:obj/X"));
            // A root ID the callback does not know gives null.
            Assert.Null(SavableObjectLinkDef.FromObjectLink("/Root:other/Its"));
            // An unknown item under a known root throws instead.
            Assert.Throws<Exception>(() => SavableObjectLinkDef.FromObjectLink("/Root:r1/Its/It:9"));
        }

        [Fact]
        public void CloneCopiesTheTreeUnderTheNewParent()
        {
            root.SetSetting("plain", new Plain { Name = "p" }).SetSetting("count", 3);
            var parent = new Root();

            Root clone = root.Clone(parent);

            Assert.Same(parent, clone.Parent);
            Assert.Equal(new[] { 1, 2 }, clone.Items.Select(i => i.Number));
            Assert.All(clone.Items, i => Assert.Same(clone.Items, i.Parent));
            Assert.Same(clone, clone.Items.Parent);
            Assert.Same(clone, clone.Settings.Parent);
            Assert.All(clone.Settings, s => Assert.Same(clone.Settings, s.Parent));
            Plain plain = (Plain)clone.Settings["plain"];
            // The plain-class setting is copied rather than shared.
            Assert.NotSame(root.Settings["plain"], plain);
            Assert.Equal(("p", 3), (plain.Name, (int)clone.Settings["count"]));

            var safe = new SafeItems { Parent = root };
            safe.Add(new Item { Number = 5 });
            // SafeItems clones the same way, with each copied item placed under the copy.
            SafeItems safeClone = safe.Clone(clone);
            Assert.Same(clone, safeClone.Parent);
            Assert.Equal(5, Assert.Single(safeClone).Number);
            Assert.NotSame(safe[0], safeClone[0]);
            Assert.Same(safeClone, safeClone[0].Parent);
        }

        [Fact]
        public void ValueGroupClonesKeepIDsAndHangUnderTheCopy()
        {
            // The groups are built without parents, so the parents checked below are the ones
            // Clone sets.
            var groups = new SavableValueGroups { Definitions = new SavableValueDefs() };
            groups.Definitions.Add(new SavableValueDef { ID = 7, Description = "d", Required = true });
            groups.Add(new SavableValueGroup { ID = 3, Name = "g", Values = new SavableValues() });
            groups[0].Values.Add(new Values.Text { ID = 1, Name = "t", Value = "v" });

            SavableValueGroups clone = groups.Clone(root);

            Assert.Same(root, clone.Parent);
            SavableValueDef def = Assert.Single(clone.Definitions);
            // IDs are long.
            Assert.Equal((7L, "d", true), (def.ID, def.Description, def.Required));
            Assert.Same(clone, clone.Definitions.Parent);
            SavableValueGroup group = Assert.Single(clone);
            Assert.Equal((3L, "g"), (group.ID, group.Name));
            Assert.Same(clone, group.Parent);
            Assert.Same(group, group.Values.Parent);
            Assert.Same(group.Values, group.Values[0].Parent);
            Assert.Equal("v", group.Values.Get<Values.Text>("t").Value);
        }

        [Fact]
        public void SafeChangesLeaveARunningEnumerationAlone()
        {
            var safe = new SafeItems { Parent = root };
            Item first = new Item { Number = 1 };
            safe.SafeAdd(first).SafeAdd(new Item { Number = 2 });

            // The loop still visits both original items. Traced in order: [1,2] becomes [10,1,2],
            // then [10,2], then [10]; the second pass gives [20,10], removing first does nothing,
            // and [20] remains.
            foreach (Item item in safe)
            {
                safe.SafeInsert(0, new Item { Number = item.Number * 10 });
                safe.SafeRemove(first);
                safe.SafeRemoveAt(safe.Count - 1);
            }

            Assert.Equal(new[] { 20 }, safe.Select(i => i.Number));
            Assert.All(safe, i => Assert.Same(safe, i.Parent));
            // SafeRemove reports false for an item that is no longer present.
            Assert.False(safe.SafeRemove(first));
            // Plain Add during enumeration still throws.
            Assert.Throws<InvalidOperationException>(() => { foreach (Item item in safe) safe.Add(new Item()); });
        }
    }
}
