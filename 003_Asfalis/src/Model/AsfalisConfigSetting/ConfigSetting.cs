using System;
using System.Xml.Serialization;
using System.IO;
using System.Reflection;

namespace Asfalis.Model.AsfalisConfigSetting
{
    /// <summary>
    /// Config setting
    /// </summary>
    [XmlRoot("ConfigSetting")]
    public class ConfigSetting
    {
        /// <summary>
        /// ConfigSetting instance
        /// </summary>
        private static ConfigSetting _configSetting;
        public string AsfalisConfigSettingXmlPath { get; set; }

        /// <summary>
        /// Get ConfigSetting instance
        /// </summary>
        /// <returns>ConfigSetting instance</returns>
        public static ConfigSetting Deserialize()
        {
            // The instance is cached only after a successful load. A failed load leaves the field
            // null, so the next call reads the file again.
            if (_configSetting != null) return _configSetting;

            try
            {
                // Location is the assembly file itself, so "..\" steps from the file to its
                // folder. For example, C:\app\Asfalis.exe resolves to
                // C:\app\config\AsfalisConfig_Setting.xml.
                string xmlSettingPath =
                    Path.GetFullPath(Path.Combine(Assembly.GetExecutingAssembly().Location,
                    @"..\config\AsfalisConfig_Setting.xml"));

                string xmlStr;
                // The whole file is read and the reader disposed before parsing, so the file is
                // not held open during deserialization.
                using (StreamReader reader = new StreamReader(xmlSettingPath))
                {
                    xmlStr = reader.ReadToEnd();
                }
                XmlSerializer serializer = new XmlSerializer(typeof(ConfigSetting));
                _configSetting = (ConfigSetting)serializer.Deserialize(new StringReader(xmlStr));
                // Path and language are set after deserializing, so they reflect this process and
                // replace any same-named elements read from the file.
                _configSetting.AsfalisConfigSettingXmlPath = xmlSettingPath;
                // This is the UI culture of the thread making the first call, for example "en". It
                // is fixed for the lifetime of the cache and matches the lang codes used by
                // GetLabel and GetDescription.
                _configSetting.ApplicationLang = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
            }
            catch (Exception ex)
            {
                // A missing file or malformed XML is only written to the console, and the method
                // then returns null.
                Console.WriteLine(ex.Message);
            }

            return _configSetting;
        }

        public string ApplicationLang { get; set; }

        /// <summary>
        /// The type of value configured for CIM Service.
        /// </summary>
        public static class ConfigurationType
        {
            /// <summary>
            /// The value of the writer will be configured as CIM Service launch option.
            /// </summary>
            public const string Writer = "writer";
            /// <summary>
            /// The value of the reader will be configured as CIM Service launch option.
            /// </summary>
            public const string Reader = "reader";
            /// <summary>
            /// The value of the optimizer will be configured as CIM Service launch option.
            /// </summary>
            public const string Optimizer = "optimizer";
        }

        /// <summary>
        /// Property
        /// </summary>
        [XmlElement("Property")]
        public Property Property { get; set; }

        /// <summary>
        /// CadInfo list
        /// </summary>
        [XmlElement("CadInfoList")]
        public CadInfoList CadInfoList { get; set; }

        /// <summary>
        /// CIM Service list
        /// </summary>
        [XmlElement("ServiceList")]
        public ServiceList ServiceList { get; set; }

        /// <summary>
        /// Get cad id by cad info id
        /// </summary>
        /// <param name="cadInfoId">cad info id</param>
        public string FindCadIdByCadInfoId(string cadInfoId)
        {
            // CadInfoList and its Items must be loaded. A non-empty cadId from the file takes
            // priority over the built-in table below.
            foreach (CadInfo cadInfo in CadInfoList.Items)
            {
                // An entry whose cadId is empty is skipped, so its id still falls through to the
                // table.
                if (cadInfo.Id == cadInfoId && !string.IsNullOrEmpty(cadInfo.CadId))
                {
                    return cadInfo.CadId;
                }
            }

            // These are built-in ids for known cadInfo ids. An unknown id returns null.
            switch (cadInfoId)
            {
                case "catiav5":
                    return "117";
                case "nx":
                    return "114";
                case "proe":
                    return "104";
                case "cadmeistersa":
                    return "121";
                case "acis":
                    return "102";
                case "catiav4":
                    return "106";
                case "iges":
                    return "199";
                case "parasolid":
                    return "105";
                case "step":
                    return "198";
                case "stl":
                    return "181";
                case "xvl":
                    return "130";
                case "plmxml":
                    return "194";
                case "stepbom":
                    return "175";
                default:
                    return null;
            }
        }
    }
}
