/*
 * Loads the list of basic options for one CAD, step and language from XML and keeps every
 * successfully parsed result in a process-wide static cache. A repeated call with the same
 * arguments returns the same cached instance, so changes made to it are seen by every later
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Asfalis.Model.Basic
{
    [XmlRoot("BasicOptions")]
    public class BasicOptions
    {
        /// <summary>
        /// Keyed by cad + step + lang concatenated with no separator. Only successful loads are
        /// stored, so a missing file is looked for again on every call.
        /// </summary>
        static Dictionary<string, BasicOptions> _basicOptionMap = new Dictionary<string, BasicOptions>();

        [XmlElement("BasicOption")]
        public ObservableCollection<BasicOption> BasicOptionList { get; set; }

        #region 便利メソッド

        static string OptionXmlFile(string cad, string step, string lang)
        {
            // Resolves config\<step>\BasicOption_<cad> relative to the assembly, with spaces in
            // the CAD name replaced by underscores (for example "A B" becomes BasicOption_A_B).
            return AsfalisHelper.GetAvailableXmlFile(System.Reflection.Assembly.GetExecutingAssembly().Location,
                                                     @"..\config\" + step + @"\BasicOption_" + cad.Replace(' ', '_'), lang, "en");
        }

        public static BasicOptions Deserialize(string cad, string step, string lang)
        {
            BasicOptions basicOptions = null;
            // Modelリストにキャッシュが存在する場合はそれを返す
            string cacheKey = cad + step + lang;

            if (_basicOptionMap.ContainsKey(cacheKey))
            {
                return _basicOptionMap[cacheKey];
            }

            // ファイル読み込み
            var xmlPath = OptionXmlFile(cad, step, lang);
            try
            {
                // A missing file is not an error here: the method returns null with nothing
                // printed.
                if (File.Exists(xmlPath))
                {
                    var xmlString = File.ReadAllText(xmlPath);
                    XmlSerializer ser = new XmlSerializer(typeof(BasicOptions));
                    basicOptions = (BasicOptions)ser.Deserialize(new StringReader(xmlString));
                    // The entry is added only after a successful parse, so a file that fails to
                    // parse is retried on the next call.
                    _basicOptionMap.Add(cacheKey, basicOptions);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return basicOptions;
        }

        #endregion
    }
}
