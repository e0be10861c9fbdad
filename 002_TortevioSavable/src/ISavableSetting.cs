/*
 * Describes one setting: an ID plus data whose JSON form is handled by SavableSettingConverter.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Tortevio.Savable
{
    public interface ISavableSetting
    {
        string ID { get; set; }

        [JsonConverter(typeof(SavableSettingConverter))]
        object Data { get; set; }


    }
}
