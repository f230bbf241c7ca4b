using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Execution pattern name List list
    /// </summary>
    public class LabelLocaleList
    {
        /// <summary>
        /// Execution pattern name each localized string
        /// </summary>
        [XmlElement("Locale")]
        public ObservableCollection<LabelLocale> Items { get; set; }
    }
}
