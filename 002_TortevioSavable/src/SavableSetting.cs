/*
 * A savable setting with short name SS, identified by ID, whose Data may hold any value; Clone
 * returns plain values unchanged and clones object Data with the new setting as its parent.
 */
using Newtonsoft.Json.Linq;
using System.Text.Json;

namespace Tortevio.Savable
{
    [SavableAttribute("SS")]
    public class SavableSetting : Savable<SavableSetting>, ISavableSetting
    {
        [SavableID]
        public string ID { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(SavableSettingConverter))]
        public object Data { get; set; }

        public override SavableSetting Clone(ISavable parent)
        {
            var setting = new SavableSetting();
            setting.Parent = parent;
            setting.ID = ID;
            setting.Data = Data.Clone(setting);
            return setting;
        }
    }
}
