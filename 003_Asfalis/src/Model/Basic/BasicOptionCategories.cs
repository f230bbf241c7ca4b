/*
 * Loads the category tree that groups basic options for display from a language-specific XML file
 * next to the application. Deserialize resolves the file path, parses it with XmlSerializer, and
 * returns null on any failure after printing the error to the console. A category refers to
 * options by key through BasicOptionRefs and can nest further categories under the same element
 * name, so the tree can have any depth.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml.Serialization;

namespace Asfalis.Model.Basic
{
    [XmlRoot("BasicOptionCategories")]
    public class BasicOptionCategories
    {
        public BasicOptionCategories()
        {
        }

        [XmlElement("BasicOptionCategory")]
        public ObservableCollection<BasicOptionCategory> BasicCategoryList { get; set; }


        #region 便利メソッド

        static string OptionXmlFile(string lang)
        {
            // The path is relative to the executing assembly's folder, under
            // ..\config\BasicOption_Category. The language and "en" are both passed to the helper,
            // which picks the file.
            return AsfalisHelper.GetAvailableXmlFile(System.Reflection.Assembly.GetExecutingAssembly().Location, @"..\config\BasicOption_Category", lang, "en");
        }

        public static BasicOptionCategories Deserialize(string lang)
        {
            BasicOptionCategories basicCategories = null;

            var xmlPath = OptionXmlFile(lang);
            try
            {
                // A missing file is raised as an exception so that it takes the same path as parse
                // errors: the message is printed and null is returned.
                if (!File.Exists(xmlPath)) { throw new Exception(string.Format("File not exist: {0}", xmlPath)); }
                var xmlString = File.ReadAllText(xmlPath);
                XmlSerializer ser = new XmlSerializer(typeof(BasicOptionCategories));
                // Nothing is cached here, so each call reads and parses the file again.
                basicCategories = (BasicOptionCategories)ser.Deserialize(new StringReader(xmlString));
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return basicCategories;
        }

        #endregion 便利メソッド
    }

    public class BasicOptionCategory
    {
        public BasicOptionCategory()
        {
        }

        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlAttribute("label")]
        public string Label { get; set; }

        [XmlElement("BasicOptionRefs")]
        public BasicOptionRefs BasicOptionRefs { get; set; }

        /// <summary>
        /// Same element name as the root's list, which is what allows categories to nest
        /// recursively.
        /// </summary>
        [XmlElement("BasicOptionCategory")]
        public ObservableCollection<BasicOptionCategory> BasicCategoryList { get; set; }
    }

    public class BasicOptionRefs
    {
        public BasicOptionRefs()
        {
        }

        /// <summary>
        /// Holds only option keys; matching them to BasicOption entries is left to the caller.
        /// </summary>
        [XmlElement("BasicOptionRef")]
        public ObservableCollection<BasicOptionRef> BasicOptionRefList { get; set; }
    }

    public class BasicOptionRef
    {
        public BasicOptionRef()
        {
        }

        [XmlAttribute("key")]
        public string Key { get; set; }
    }

}
