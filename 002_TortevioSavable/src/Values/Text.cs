namespace Tortevio.Savable.Values
{
    /// <summary>
    /// Built-in value type holding one string, written by its short name "Text".
    /// </summary>
    public class Text : SavableValue
    {
        public string Value { get; set; }

        public Text()
        {
        }

        public Text(SavableValueSerialized serialized)
        {
            ID    = serialized.ID;
            Name  = serialized.Name;
            Value = serialized.Value;
        }

        public override SavableValueSerialized Serialize()
        {
            return new SavableValueSerialized { ID = ID, Name = Name, Type = GetType(), Value = Value };
        }
    }
}
