using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Set of dependent services
    /// </summary>
    public class InternalServiceList
    {
        /// <summary>
        /// External reference of dependent services
        /// </summary>
        [XmlElement("InternalService")]
        public ObservableCollection<InternalService> Items { get; set; }
    }

    /// <summary>
    /// Dependent service
    /// </summary>
    public class InternalService
    {
        /// <summary>
        /// CIM service name of dependent service
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }
    }
}
