using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Set of selectable Cad Versions
    /// </summary>
    public class CadVersionList
    {
        /// <summary>
        /// Details of CAD version and installer key
        /// </summary>
        [XmlElement("CadVersion")]
        public ObservableCollection<CadVersion> Items { get; set; }
    }

    /// <summary>
    /// CAD version and installer key
    /// </summary>
    public class CadVersion
    {
        /// <summary>
        /// CAD version
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// CAD version
        /// </summary>
        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// Installation software key
        /// </summary>
        [XmlAttribute("installationKey")]
        public string InstallationKey { get; set; }
    }
}
