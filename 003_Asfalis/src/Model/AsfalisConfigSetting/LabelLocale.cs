using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Execution pattern name Localized character string
    /// </summary>
    public class LabelLocale
    {
        /// <summary>
        /// language code
        /// </summary>
        [XmlAttribute("lang")]
        public string Language
        {
            // Compared by exact, case-sensitive equality with the two-letter UI language, for
            // example "en".
            get; set;
        }

        /// <summary>
        /// Localized character string
        /// </summary>
        [XmlAttribute("label")]
        public string Label
        {
            get; set;
        }
    }
}
