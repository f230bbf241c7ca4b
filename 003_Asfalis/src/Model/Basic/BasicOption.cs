/*
 * XML-bound model for a single basic option, read from config files by XmlSerializer through each
 * class's public parameterless constructor and property setters. Every attribute is kept as a raw
 * string, with no parsing or validation at this level. An option can carry a MappingRule, in which
 * each From value lists the To key/value pairs it maps to, and a list of keys of other basic
 * options it is force-bound to.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Asfalis.Model.Basic
{
    public class BasicOption
    {
        public BasicOption()
        {
        }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("type")]
        public string Type { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlAttribute("cadSupport")]
        public string CadSupport { get; set; }

        [XmlAttribute("cadParamKey")]
        public string CadParamKey { get; set; }

        [XmlAttribute("fixedValue")]
        public string FixedValue { get; set; }

        [XmlAttribute("dependentBasicKey")]
        public string DependentBasicKey { get; set; }

        [XmlAttribute("parentControl")]
        public string ParentControl { get; set; }

        /// <summary>
        /// Optional child element. When the XML has no MappingRule, this property stays null, so
        /// readers must check it before walking FromList.
        /// </summary>
        [XmlElement("MappingRule")]
        public MappingRule Rule { get; set; }

        [XmlElement("ForceBindBasicOptions")]
        public ForceBindBasicOptions ForceBindBasicOptions { get; set; }
    }

    public class MappingRule
    {
        public MappingRule()
        {
        }

        /// <summary>
        /// Without a wrapper element, each From appears directly and repeatedly under MappingRule.
        /// One From value can yield several To key/value pairs.
        /// </summary>
        [XmlElement("From")]
        public ObservableCollection<From> FromList { get; set; }
    }

    public class From
    {
        public From()
        {
        }

        [XmlAttribute("value")]
        public string Value { get; set; }

        [XmlElement("To")]
        public ObservableCollection<To> ToList { get; set; }
    }

    public class To
    {
        public To() 
        {
        }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class ForceBindBasicOptions
    {
        public ForceBindBasicOptions()
        {
        }

        /// <summary>
        /// ForceBindBasicOption children sit directly under the ForceBindBasicOptions element. Each
        /// child carries only the key of another option.
        /// </summary>
        [XmlElement("ForceBindBasicOption")]
        public ObservableCollection<ForceBindBasicOption> ForceBindBasicOptionList { get; set; }
    }

    public class ForceBindBasicOption
    {
        public ForceBindBasicOption()
        {
        }

        [XmlAttribute("key")]
        public string Key { get; set; }
    }
}
