/*
 * Resolves a language-specific XML file named basename_lang.xml in dir, falling back to
 * basename_fallbackLang.xml; e.g. basename "Setting" with lang "ja" tries Setting_ja.xml, then
 * Setting_en.xml. The full path of the first existing file is returned, or an empty string when
 * neither exists.
 */
using System.IO;

namespace Asfalis.Model
{
    class AsfalisHelper
    {

        /// <param name="fallbackLang">指定langのファイルが存在しない場合に使用するlang（default:en）</param>
        public static string GetAvailableXmlFile(string dir, string basename, string lang, string fallbackLang = "en")
        {
            var availableFile = string.Format("{0}_{1}.xml", basename, lang);
            var xmlPath = Path.GetFullPath(Path.Combine(dir, availableFile));
            if (File.Exists(xmlPath))
            {
                return xmlPath;
            }
            // The retry is skipped when lang already equals fallbackLang, so the same path is
            // never tested twice.
            if (lang != fallbackLang)
            {
                availableFile = string.Format("{0}_{1}.xml", basename, fallbackLang);
                xmlPath = Path.GetFullPath(Path.Combine(dir, availableFile));
                if (File.Exists(xmlPath))
                {
                    return xmlPath;
                }
            }
            return "";
        }
    }
}
