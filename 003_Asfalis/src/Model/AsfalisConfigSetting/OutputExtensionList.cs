using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Service Output Format Extension List
    /// </summary>
    public class OutputExtensionList
    {
        /// <summary>
        /// Output format extension
        /// </summary>
        [XmlElement("Extension")]
        public ObservableCollection<Extension> Items { get; set; }
    }

    /// <summary>
    /// Output Format Extension 
    /// </summary>
    public class Extension
    {
        /// <summary>
        /// Output Format Extension Name
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// File extensions containing periods
        /// </summary>
        public string Extname { get { return '.' + Name; } }

        /// <summary>
        /// Output Format Extension Type (If type is not specified, all types are supported.)
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// Is it the representative file extension to convert
        /// </summary>
        [XmlAttribute("is_top")]
        public string IsTop { get; set; }

        /// <summary>
        /// Is the file extension used for assembly up conversion default?
        /// </summary>
        [XmlAttribute("is_assembly_default")]
        public string IsAssemblyDefault { get; set; }

        /// <summary>
        /// Is the file extension used for a part up conversion default?
        /// </summary>
        [XmlAttribute("is_part_default")]
        public string IsPartDefault { get; set; }
    }
}
