using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Banner Localization Description
    /// </summary>
    public class Locale
    {
        /// <summary>
        /// language code
        /// </summary>
        [XmlAttribute("lang")]
        public string Language
        {
            // Matched by exact equality in GetLabel and GetDescription, and "en" entries serve as
            // the fallback.
            get; set;
        }

        /// <summary>
        /// description
        /// </summary>
        [XmlAttribute("desc")]
        public string Description
        {
            get; set;
        }
    }
}
