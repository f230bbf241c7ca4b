using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// CAD name localization list
    /// </summary>
    public class LocaleList
    {
        /// <summary>
        /// Each localized string
        /// </summary>
        [XmlElement("Locale")]
        public ObservableCollection<Locale> Items { get; set; }
    }
}
