/*
 * Maps an XML log document onto nested classes for XmlSerializer and reads it back with Load. The
 * root list holds log entries typed by a "type" attribute, and the writer and reader accessors
 * pick the first entry typed "CAD2ENF" or "ENF2CAD". Each entry carries process info with an
 * output file name and a list of environment variables that can be looked up by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace Asfalis.Model
{
    public class AsfalisXmlLog
    {
        [XmlRoot("AsfalisLogList", Namespace="http://ns.vendor.example/2006/ASFALIS-NS/")]
        public class AsfalisLogList
        {
            [XmlElement("AsfalisLog", typeof(AsfalisLog))]
            public List<AsfalisLog> Items { get; set;}
            public AsfalisLog WriterAsfalisLog
            {
                get
                {
                    // The comparison is exact and case-sensitive; if no entry matches, the result
                    // is null.
                    return this.Items.FirstOrDefault(log => log.Type == "CAD2ENF");
                }
            }
            public AsfalisLog ReaderAsfalisLog
            {
                get
                {
                    return this.Items.FirstOrDefault(log => log.Type == "ENF2CAD");
                }
            }
        }

        public class AsfalisLog
        {
            [XmlAttribute("type")]
            public string Type { get; set; }
            [XmlElement("ProcessInfo")]
            public ProcessInfo ProcessInfo { get; set; }
        }

        public class ProcessInfo
        {
            [XmlElement("OutputFile")]
            public OutputFile OutputFile { get; set; }
            [XmlElement("EnvironmentVariables")]
            public EnvironmentVariables EnvironmentVariables { get; set; }
        }

        public class OutputFile
        {
            [XmlAttribute("fileName")]
            public string FileName { get; set; }

        }
        public class EnvironmentVariables
        {
            [XmlElement("EnvironmentVariable")]
            public List<EnvironmentVariable> Items { get; set; }

            public string GetValue(string name)
            {
                // Returns the value of the first variable whose name is exactly equal, or null if
                // there is none.
                foreach (var env in this.Items)
                {
                    if (env.Name == name)
                    {
                        return env.Value;
                    }
                }
                return null;
            }
        }

        public class EnvironmentVariable
        {
            [XmlAttribute("name")]
            public string Name { get; set; }
            [XmlAttribute("value")]
            public string Value { get; set; }
        }

        public static AsfalisLogList Load(string filePath)
        {
            // Any failure, such as a missing file or XML whose root name and namespace don't
            // match, is swallowed and reported as null, so callers can't tell the causes apart.
            try
            {
                using (var sr = new StreamReader(filePath))
                {
                    var serializer = new XmlSerializer(typeof(AsfalisLogList));
					return serializer.Deserialize(sr) as AsfalisLogList;
                }
            }
            catch { }
            return null;
        }
    }
}
