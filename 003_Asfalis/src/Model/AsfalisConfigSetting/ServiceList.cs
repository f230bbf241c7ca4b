using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// CIM Service list
    /// </summary>
    public class ServiceList
    {
        /// <summary>
        /// CIM service information
        /// </summary>
        [XmlElement("Service")]
        public ObservableCollection<Service> Items { get; set; }
    }

    /// <summary>
    /// CIM Service information
    /// </summary>
    public class Service
    {
        /// <summary>
        /// Execution pattern name
        /// </summary>
        [XmlAttribute("label")]
        public string Label { get; set; }

        /// <summary>
        /// CIM service name
        /// </summary>
        [XmlAttribute("id")]
        public string Id { get; set; }

        /// <summary>
        /// Execution pattern type(reader：Reader execution ,writer：Writer execution, optimizer：optimizer execution )
        /// </summary>
        [XmlAttribute("type")]
        public string Type { get; set; }

        /// <summary>
        /// CIM Service switch string name (product code numbers applied to each program)
        /// </summary>
        [XmlAttribute("product_code")]
        public string ProductCode { get; set; }

        /// <summary>
        /// Ingredient pattern selection item section name of adapter setting file
        /// </summary>
        [XmlAttribute("parameter_section")]
        public string ParameterSection { get; set; }

        /// <summary>
        /// Conversion server service type to be recorded in the parameter file of the product
        /// </summary>
        [XmlAttribute("default_adapter_type")]
        public string DefaultAdapterType { get; set; }

        /// <summary>
        /// Set of optional conditions
        /// </summary>
        [XmlElement("ConditionList")]
        public ConditionList ConditionList { get; set; }

        /// <summary>
        /// Set of dependent services
        /// </summary>
        [XmlElement("InternalServiceList")]
        public InternalServiceList InternalServiceList { get; set; }


        /// <summary>
        /// Service Output Format Extension List
        /// </summary>
        [XmlElement("OutputExtensionList")]
        public OutputExtensionList OutputExtensionList { get; set; }

        /// <summary>
        /// Setting options list
        /// </summary>
        [XmlElement("ConfigList")]
        public ConfigList ConfigList { get; set; }

        /// <summary>
        /// CIM service name localization list
        /// </summary>
        [XmlElement("LocaleList")]
        public LabelLocaleList LocaleList { get; set; }

        /// <summary>
        /// Default output format extension proprietary to CIM service (set only for files that do not specify output)
        /// </summary>
        [XmlAttribute("default_output_extension")]
        public string DefaultOutputExtension { get; set; }

        /// <summary>
        /// Use CIM/CNT standard transformation pattern used for standard extension
        /// </summary>
        [XmlAttribute("use_specified_extension")]
        public string UseSpecifiedExtension { get; set; }

        /// <summary>
        /// CAD ID
        /// </summary>
        public string CadId
        {
            get
            {
                // Without a product code there is no CAD ID, and the result is null rather than
                // empty.
                if (!string.IsNullOrEmpty(ProductCode))
                {
                    // Id must be non-null whenever ProductCode is set. These prefixes must stay in
                    // step with IsWriter, which treats the same services as non-writers.
                    if (Id.StartsWith("enf") || Id.StartsWith("fbt"))
                    {
                        // The last character is followed by characters 3 and 4. For example,
                        // "1234567" gives "7" + "45" = "745". ProductCode needs at least 5
                        // characters or Substring throws.
                        return ProductCode.LastOrDefault().ToString() + ProductCode.Substring(3, 2);
                    }
                    else
                    {
                        // The first three characters are used, so "1234567" gives "123".
                        // ProductCode needs at least 3 characters.
                        return ProductCode.Substring(0, 3);
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Whether CIM service is Writer
        /// </summary>
        public bool? IsWriter
        {
            get
            {
                // With no product code the answer is unknown, so null is returned; callers must
                // tell null apart from false.
                if (!string.IsNullOrEmpty(ProductCode))
                {
                    // This uses the same prefix test as CadId. Services starting with "enf" or
                    // "fbt" are not writers.
                    if (Id.StartsWith("enf") || Id.StartsWith("fbt"))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Returns the CIM Service name corresponding to the UI language from [LocaleList] in the input configuration file.
        /// Returns the CIM Service name influenced in English if there is no language information for the UI language.
        /// </summary>
        /// <param name="lang">Language of UI</param>
        /// <returns>CIM Service name</returns>
        public string GetLabel(string lang)
        {
            if (LocaleList == null)
            {
                return this.Label;
            }
            // This is the same lookup as CadInfo.GetLabel, but over LabelLocale, whose text is in
            // the label attribute instead of desc. LocaleList.Items must be set when LocaleList is
            // present.
            var localeData = this.LocaleList.Items.FirstOrDefault(l => l.Language == lang);
            if (localeData != null)
            {
                return localeData.Label;
            }
            localeData = this.LocaleList.Items.FirstOrDefault(l => l.Language == "en");
            if (localeData != null)
            {
                return localeData.Label;
            }
            // If neither lang nor English is listed, the label attribute is returned.
            return this.Label;
        }
    }
}
