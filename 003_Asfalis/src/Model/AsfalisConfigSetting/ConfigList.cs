using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Config list
    /// </summary>
    public class ConfigList
    {
        /// <summary>
        /// Config
        /// </summary>
        [XmlElement("Config")]
        public ObservableCollection<Config> Items { get; set; }
    }

    /// <summary>
    /// Config
    /// </summary>
    public class Config
    {
        /// <summary>
        /// CIM Service value setting method
        /// </summary>
        [XmlAttribute("mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Whether it is a required configuration item
        /// </summary>
        public bool IsMandatory => Mode == "m";

        /// <summary>
        /// CIM Service type（reader : reader execution, writer : writer execution, optimizer : optimizer execution）
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// CIM Service option key name
        /// </summary>
        [XmlAttribute("key")]
        public string Key { get; set; }

        /// <summary>
        /// CIM Service V-Loader Option 1 (-o): CIM Service option value
        /// </summary>
        [XmlAttribute("value")]
        public string Value { get; set; }

        /// <summary>
        /// Banner localization description
        /// </summary>
        [XmlElement("Locale")]
        public ObservableCollection<Locale> LocaleList { get; set; }

        /// <summary>
        /// Get the description from the language code of the UI. Get description by UI language in English if there is no corresponding language. If there is no English string either, return NULL
        /// </summary>
        /// <returns>Description string</returns>
        public string GetDescription(string lang)
        {
            // Unlike CadInfo.GetLabel there is no null check here, so LocaleList must be set
            // before this is called. Matching is exact and case-sensitive on the language code.
            Locale locale = LocaleList.FirstOrDefault(l => l.Language == lang);
            if (locale != null)
            {
                return locale.Description;
            }
            // This is the same English fallback the label lookups use. When lang is "en" it
            // repeats the search above.
            locale = LocaleList.FirstOrDefault(l => l.Language == "en");
            if (locale != null)
            {
                return locale.Description;
            }
            // Config has no plain attribute to fall back on, unlike the label lookups. Callers
            // must therefore handle a null description when neither lang nor "en" is listed.
            return null;
        }

        /// <summary>
        /// Setting type of Config value
        /// basic : Mandatory item for execution, parameter : Default value required for parameter file generation
        /// </summary>
        [XmlAttribute("keyType")]
        public string KeyType { get; set; }

        /// <summary>
        /// Whether the setting type is "basic"
        /// </summary>
        public bool IsBasic => KeyType == "basic";

        /// <summary>
        /// Whether the setting type is "parameter"
        /// </summary>
        public bool IsParameter => KeyType == "parameter";

        /// <summary>
        /// Target end of Config value
        /// internal : Inside the CIM service, external : Can be edited outside CIM service
        /// </summary>
        [XmlAttribute("target")]
        public string Target { get; set; }
    }
}
