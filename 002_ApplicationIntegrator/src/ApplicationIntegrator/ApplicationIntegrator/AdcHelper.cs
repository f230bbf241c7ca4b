/*
 * Finds a controller installation through the local-machine registry and reads its scenario folder
 * from an ini file inside the install directory. GetInstallation tries the plain SOFTWARE path
 * first and then the Wow6432Node path. It reads the Location value from whichever key opens and
 * passes it to the AdcInstallation constructor, which parses the ini file. A missing key or an
 * empty location gives null.
 */
using System;
using System.IO;

namespace Elysium.ApplicationIntegrator
{
    public class AdcHelper
    {
        public class AdcInstallation
        {
            public string InstallDir { get; private set; }

            public string ScenarioDirectory { get; private set; }

            /// <summary>
            /// ScenarioDirectory stays null when the ini file is missing or has no line starting
            /// with "ScenarioFolder=". The loop stops at the first matching line, so
            /// "ScenarioFolder=D:\Scen" yields "D:\Scen" and any later match is ignored.
            /// </summary>
            public AdcInstallation(string location)
            {
                InstallDir = location;
                string iniPath = Path.Combine(InstallDir, "config", "DesktopController.ini");
                if (File.Exists(iniPath))
                {
                    foreach (var line in File.ReadAllLines(iniPath))
                    {
                        if (line.StartsWith("ScenarioFolder="))
                        {
                            var parts = line.Split('=');
                            if (parts.Length > 1)
                            {
                                ScenarioDirectory = parts[1];
                            }
                            break;
                        }
                    }
                }
            }
        }

        public static AdcInstallation GetInstallation()
        {
            var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Elysium\\ASFALIS_Controller");
            if (key == null)
            {
                key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\Elysium\\ASFALIS_Controller");
                if (key == null)
                {
                    return null;
                }
            }

            var location = key.GetValue("Location") as string;
            key.Close();
            if (string.IsNullOrEmpty(location))
            {
                return null;
            }
            return new AdcInstallation(location);
        }
    }
}
