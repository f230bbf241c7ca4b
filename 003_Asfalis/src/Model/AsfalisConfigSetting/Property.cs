using System;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Property
    /// </summary>
    public class Property
    {
        /// <summary>
        /// Version
        /// </summary>
        [XmlElement("Version")]
        public Version Version { get; set; }
    }

    /// <summary>
    /// Version
    /// </summary>
    public class Version
    {
    }
}
