/*
 * Describes one value definition: an ID plus display and validation options, all saved as XML
 * attributes.
 */
namespace Tortevio.Savable
{
    public class SavableValueDef : Savable<SavableValueDef>
    {
        [System.Xml.Serialization.XmlAttribute]
        public long ID { get; set; }

        [System.Xml.Serialization.XmlAttribute]
        public string Description { get; set; } = "";
        [System.Xml.Serialization.XmlAttribute]
        public bool ShowTitle { get; set; } = true;
        [System.Xml.Serialization.XmlAttribute]
        public string ValidatorText { get; set; } = null;
        [System.Xml.Serialization.XmlAttribute]
        public bool Required { get; set; } = false;
        [System.Xml.Serialization.XmlAttribute]
        public int Style { get; set; }

        /// <summary>
        /// Copies each property declared here onto a new definition under the given parent; a
        /// property added to this class has to be added here too, or clones will lose its value.
        /// </summary>
        public override SavableValueDef Clone(ISavable parent)
        {
            return new SavableValueDef()
            {
                Parent = parent,
                ID = this.ID,
                Description = this.Description,
                Required = this.Required,
                ShowTitle = this.ShowTitle,
                Style = this.Style,
                ValidatorText = this.ValidatorText
            };
        }
    }
}
