using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Optional conditions
    /// </summary>
    public class ConditionList
    {
        /// <summary>
        /// Optional conditions
        /// </summary>
        [XmlElement("Condition")]
        public ObservableCollection<Condition> Items { get; set; }
    }

    /// <summary>
    /// Condition information
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Optional CAD version
        /// </summary>
        [XmlAttribute("cad_version")]
        public string CadVersion { get; set; }

        /// <summary>
        /// Optional component file name
        /// </summary>
        [XmlAttribute("component_path")]
        public string ComponentPath { get; set; }
    }
}
