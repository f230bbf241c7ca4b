using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// File type list
    /// </summary>
    public class CadInfoList
    {
        /// <summary>
        /// File type
        /// </summary>
        [XmlElement("CadInfo")]
        public ObservableCollection<CadInfo> Items { get; set; }
    }

    /// <summary>
    /// File type item
    /// </summary>
    public class CadInfo
    {
        /// <summary>
        /// File type item ID
        /// </summary>
        [XmlAttribute("id")]
        public string Id
        {
            get; set;
        }

        /// <summary>
        /// File type ID
        /// </summary>
        [XmlAttribute("cadId")]
        public string CadId
        {
            get; set;
        }

        /// <summary>
        /// CAD name for file selection screen and GUI appearance display
        /// </summary>
        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// Whether to allow concurrent execution of reader/writer
        /// </summary>
        [XmlAttribute("isOnMemoryModeSupported")]
        public string IsOnMemoryModeSupported { get; set; }

        /// <summary>
        /// Whether to allow concurrent execution of writer
        /// </summary>
        [XmlAttribute("isWriterOnMemoryModeSupported")]
        public string IsWriterOnMemoryModeSupported { get; set; }

        /// <summary>
        /// Set of selectable Cad Versions
        /// </summary>
        [XmlElement("CadVersionList")]
        public CadVersionList CadVersionList { get; set; }

        /// <summary>
        /// Setting options list
        /// </summary>
        [XmlElement("ConfigList")]
        public ConfigList ConfigList { get; set; }

        /// <summary>
        /// Localization List
        /// </summary>
        [XmlElement("LocaleList")]
        public LocaleList LocaleList { get; set; }

        /// <summary>
        /// Returns the Cad name corresponding to the UI language from [LocaleList] in the input configuration file.
        /// Returns the Cad name influenced in English if there is no language information for the UI language.
        /// </summary>
        /// <param name="lang">Language of UI</param>
        /// <returns>Cad Name</returns>
        public string GetLabel(string lang)
        {
            // Without a LocaleList element the plain label attribute is used. When LocaleList is
            // present, its Items is searched directly, so Items must be set.
            if (this.LocaleList == null)
            {
                return this.Label;
            }
            // This is an exact, case-sensitive match on the language code, so "JA" does not match
            // "ja". If a language appears twice, the first entry wins.
            Locale locale = this.LocaleList.Items.FirstOrDefault(l => l.Language == lang);
            if (locale != null)
            {
                return locale.Description;
            }
            // English is the fallback. When lang is already "en" this search repeats the one above
            // and finds nothing new.
            locale = this.LocaleList.Items.FirstOrDefault(l => l.Language == "en");
            if (locale != null)
            {
                return locale.Description;
            }
            // If neither lang nor English is listed, the label attribute is returned, even if it
            // is null.
            return this.Label;
        }
    }
}
